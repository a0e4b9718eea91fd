/*
 * Draws a vertical progress indicator: states are registered in order with AddState, SetState
 * picks the highlighted one by equality, and each paint lays the states out evenly down the
 * control's height. OnPaint recomputes the spacing fields first, then DrawArrow, DrawStates and
 * DrawLabels read them, so the spacing always matches the current height and state count.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Processes.Spot
{
	/// <summary>
	/// Control that shows a list of states with the current state highlighted.
	/// </summary>
	public class StateProgressCtrl : TpsControl
	{
		private int _startOffset;
		private int _increment;
		private ArrayList _states = new ArrayList();
		/// <summary>
		/// -1 means no state is highlighted; SetState also yields -1 for a state that was never
		/// added.
		/// </summary>
		private int _selectedIndex = -1;
		private Size _stateSize = new Size(16, 16);
		private Color _stateColor = Color.Gray;

		public StateProgressCtrl()
		{
		}

		private class CtrlState
		{
			public CtrlState(object state, string caption, Color selectedColor)
			{
				_state = state;
				_caption = caption;
				_selectedColor = selectedColor;
			}

			public object State
			{
				get { return _state; }
			}

			public string Caption
			{
				get { return _caption; }
			}

			public Color SelectedColor
			{
				get { return _selectedColor; }
			}

			private readonly object _state;
			private readonly string _caption;
			private readonly Color _selectedColor;
		}

		public void AddState(object state, string text, Color selectedColor)
		{
			if (state == null)
			{
				throw new ArgumentNullException("state");
			}

			// Duplicates are found with Equals, so two distinct objects that compare equal count
			// as the same state.
			if (FindStateIndex(state) != -1)
			{
				throw new ArgumentException("State is already defined");
			}

			_states.Add(new CtrlState(state, text, selectedColor));
		}

		public void SetState(object state)
		{
			_selectedIndex = FindStateIndex(state);
			// Only the left strip holding the arrow and circles is repainted, since the labels do
			// not change with the selection.
			Invalidate(new Rectangle(0, 0, StateSize.Width + 1, Height));
		}

		private int FindStateIndex(object state)
		{
			for (int i = 0; i < _states.Count; ++i)
			{
				if (((CtrlState)_states[i]).State.Equals(state))
				{
					return i;
				}
			}

			return -1;
		}

		public Size StateSize
		{
			get { return _stateSize; }
		}

		private Color StateColor
		{
			get { return _stateColor; }
		}

		private void DrawArrow(PaintEventArgs e)
		{
			int x = StateSize.Width / 2;
			Rectangle rect = new Rectangle(x, 0, x, Height);

			if (!e.ClipRectangle.IntersectsWith(rect))
			{
				return;
			}

			Pen arrowPen = new Pen(Color.Black);

			try
			{
				e.Graphics.DrawLine(arrowPen, x, 0, x, Height);
				// The two arrowhead strokes start 7 px above the bottom, 3 px to each side, and
				// meet at the bottom tip.
				e.Graphics.DrawLine(arrowPen, x - 3, Height - 7, x, Height);
				e.Graphics.DrawLine(arrowPen, x + 3, Height - 7, x, Height);
			}
			finally
			{
				if (arrowPen != null)
				{
					arrowPen.Dispose();
				}
			}
		}

		private void DrawStates(PaintEventArgs e)
		{
			SolidBrush brush = new SolidBrush(StateColor);
			Pen foreColorPen = new Pen(ForeColor);

			try
			{
				int y = _startOffset;

				for (int i = 0; i < _states.Count; ++i)
				{
					Rectangle stateCircle = new Rectangle(0, y, StateSize.Width, StateSize.Height);

					if (i == _selectedIndex)
					{
						SolidBrush selectedBrush = new SolidBrush(((CtrlState)_states[i]).SelectedColor);
						e.Graphics.FillEllipse(selectedBrush, stateCircle);
						selectedBrush.Dispose();
					}
					else
					{
						e.Graphics.FillEllipse(brush, stateCircle);
					}

					y += _increment;
				}
			}
			finally
			{
				brush.Dispose();
				foreColorPen.Dispose();
			}
		}

		private void DrawLabels(PaintEventArgs e)
		{
			// Captions sit 10 px right of the circles, each at its circle's top.
			int x = StateSize.Width + 10;
			int y = _startOffset;

			SolidBrush brush = new SolidBrush(ForeColor);

			for (int i = 0; i < _states.Count; ++i)
			{
				e.Graphics.DrawString(((CtrlState)_states[i]).Caption, Font, brush, x, y);
				y += _increment;
			}

			brush.Dispose();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			// The free height is split into count + 1 equal gaps. For example, Height 100 with 3
			// states of 16 px gives (100 - 48) / 4 = 13, so circles start at 13, 42 and 71. With
			// no states the divisor is 1, never 0.
			_startOffset = (Height - _states.Count * StateSize.Height) / (_states.Count + 1);
			_increment = _startOffset + StateSize.Height;

			DrawArrow(e);
			DrawStates(e);
			DrawLabels(e);
		}
	}
}

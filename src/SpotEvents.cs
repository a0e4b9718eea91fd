/*
 * Declares the handler signature for events that carry a DataEventArgs payload.
 */
namespace DRAVEVIO.Robotics.Processes.Spot
{
	#region Event delegates
	public delegate void DataEventHandler(object sender, DataEventArgs e);
	#endregion
}

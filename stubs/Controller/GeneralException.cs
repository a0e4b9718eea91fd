// Stand-in for the robot controller SDK: the general exception the controller throws.
using System;

namespace DRAVEVIO.Robotics
{
    public class GeneralException : Exception
    {
        public GeneralException(string message)
            : base(message)
        {
        }

        public GeneralException(string message, int hresult)
            : base(message)
        {
            HResult = hresult;
        }
    }
}

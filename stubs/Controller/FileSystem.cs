// Stand-in for the robot controller SDK: the controller file system; its environment
// variables (HOME, SYSTEM) name folders on this machine.
using System.IO;

namespace DRAVEVIO.Robotics.Controllers.FileSystemDomain
{
    public class FileSystem
    {
        private readonly VirtualState _state;

        internal FileSystem(VirtualState state)
        {
            _state = state;
        }

        public string GetEnvironmentVariableValue(string name)
        {
            string value;
            if (!_state.Env.TryGetValue(name, out value))
            {
                throw new GeneralException("no environment variable " + name);
            }
            return value;
        }

        public bool Exists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        public void GetFile(string remotePath, string localPath)
        {
            File.Copy(remotePath, localPath, true);
        }
    }
}

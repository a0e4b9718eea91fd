// Stand-in for the teach-pendant SDK: view hosting interfaces, text/image resources and assembly loading.
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;

namespace DRAVEVIO.Robotics.Tps.Taf
{
    public interface ITpsViewSetup
    {
        bool Install(object sender, object data);

        void Uninstall();
    }

    public interface ITpsViewActivation
    {
        void Activate();

        void Deactivate();
    }
}

namespace DRAVEVIO.Robotics.Taf.Base
{
    public interface ITacActivation
    {
        void Activate();

        void Deactivate();
    }

    public static class TafAssembly
    {
        public static Assembly Load(string file)
        {
            return Assembly.LoadFrom(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, file));
        }
    }
}

namespace DRAVEVIO.Robotics.Tps.Resources
{
    public class TpsResourceManager
    {
        private readonly ResourceManager _strings;
        private readonly Assembly _assembly;

        public TpsResourceManager(string baseName, Assembly assembly)
        {
            _strings = new ResourceManager(baseName, assembly);
            _assembly = assembly;
        }

        public string GetString(string name)
        {
            return _strings.GetString(name);
        }

        public Image GetImage(string name)
        {
            using (Stream stream = _assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("No embedded image " + name, name);
                }
                MemoryStream copy = new MemoryStream();
                stream.CopyTo(copy);
                copy.Position = 0;
                return Image.FromStream(copy);
            }
        }
    }
}

namespace DRAVEVIO.Robotics.Tps.Math
{
    internal static class NamespaceAnchor
    {
    }
}

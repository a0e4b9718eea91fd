// Stand-in for the robot controller SDK: namespaces src/ imports but takes no type from; one
// internal class each makes them exist.
namespace DRAVEVIO.Robotics.Controllers.SignalDomain
{
    internal static class SignalDomainNamespace
    {
    }
}

namespace DRAVEVIO.Robotics.Controllers.SafetyDomain
{
    internal static class SafetyDomainNamespace
    {
    }
}

namespace DRAVEVIO.Robotics.Controllers.RapidDomain.Exceptions
{
    internal static class ExceptionsNamespace
    {
    }
}

namespace DRAVEVIO.Robotics.Controllers.ProgramDomain
{
    internal static class ProgramDomainNamespace
    {
    }
}

namespace DRAVEVIO.Robotics.Controllers.MMCDomain
{
    internal static class MMCDomainNamespace
    {
    }
}

namespace DRAVEVIO.Robotics.Controllers.EventLogDomain.Category
{
    internal static class CategoryNamespace
    {
    }
}

namespace DRAVEVIO.Robotics.Controllers.Discovery
{
    internal static class DiscoveryNamespace
    {
    }
}

namespace DRAVEVIO.Robotics.Controllers.Discover
{
    internal static class DiscoverNamespace
    {
    }
}

namespace DRAVEVIO.Robotics.Controllers.DiscSettingVarDomain
{
    internal static class DiscSettingVarDomainNamespace
    {
    }
}

namespace DRAVEVIO.Robotics.Controllers.Common
{
    internal static class CommonNamespace
    {
    }
}

namespace Dcl
{
    internal static class DclNamespace
    {
    }
}

namespace Dcl.Base
{
    internal static class DclBaseNamespace
    {
    }
}

namespace Dcl.Data
{
    internal static class DclDataNamespace
    {
    }
}

namespace Dcl.Errors
{
    internal static class DclErrorsNamespace
    {
    }
}

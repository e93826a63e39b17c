// Stand-in for namespaces of the vendor's libraries that the code imports but takes no name from.
// A namespace exists for a using directive only when it holds a type, hence one empty internal
// class in each.

namespace Obnevio.Api.Authentication
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Obnevio.Api.Errors
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Obnevio.Base.User
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Obnevio.DocumentServices
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Obnevio.Extensions
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Obnevio.LoginWinFormsUserControl
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Obnevio.Project.Api
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Obnevio.TemplateManager.WebService
{
    internal static class NamespaceAnchor
    {
    }
}

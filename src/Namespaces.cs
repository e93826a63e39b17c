// Namespaces that files import but take nothing from yet; each needs a type to exist.

namespace Obnevio.BatchProcessor.Utils102
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Obnevio.BatchProcessor.Detail
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Obnevio.BatchProcessor.Xml
{
    internal static class NamespaceAnchor
    {
    }
}

namespace BPIClient
{
    internal static class NamespaceAnchor
    {
    }
}

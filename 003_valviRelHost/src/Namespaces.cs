// Namespaces that files of this part name in a using directive but take nothing from (an empty
// namespace of another assembly is not visible here).
namespace valviRel.Shared.Extensions { }
namespace valviRel.ServiceLayer.IOWrappers { }

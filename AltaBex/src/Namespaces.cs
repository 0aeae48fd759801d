// Namespaces the main window's view model imports; nothing is used from them.
namespace CommonClasses.Routes
{
}

namespace CommonClasses.Storages
{
}

// Namespaces the KKM files import; the protocol's types live in POSServer.POSTerminals.KKM.
namespace POSServer.POSTerminals.KKM.DTO
{
}

namespace POSServer.POSTerminals.KKM.Implementation
{
}

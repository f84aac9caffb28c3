// Namespaces that files name in a using directive but take nothing from.
namespace valviRel.Shared.Serialization.System.Text.Json { }
namespace valviRel.Shared.DTO.ClinicianMessaging.Conversations { }
namespace valviRel.Shared.Extensions { }
namespace valviRel.Shared.Enums { }
namespace valviRel.Shared.Services { }
namespace valviRel.Shared.Interfaces { }
namespace valviRel.Shared.AsyncHelpers { }
namespace valviRel.Shared.Chain { }

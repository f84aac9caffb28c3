/*
 * Single-member enum for record view conversation types; PromptGpOptIn is its zero value.
 */
namespace valviRel.Shared.DTO.RecordView
{
  public enum RecordViewConversationType
  {
    PromptGpOptIn
  }
}

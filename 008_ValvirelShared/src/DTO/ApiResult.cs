/*
 * Wraps one settable text message as the body of an API result.
 */
namespace valviRel.Shared.DTO
{
  public class ApiResult
  {
    // json constructor
    [System.Text.Json.Serialization.JsonConstructor]
    public ApiResult() { }

    public ApiResult(string message)
    {
      Message = message;
    }

    public string Message { get; set; }
  }
}

/*
 * Holds a code and its display name, both fixed by the constructor and never changed afterwards.
 */
namespace valviRel.UI.MessagePatient
{
  public class OdsCodeAndName
  {
    public string Code { get; }
    public string Name { get; }

    public OdsCodeAndName(string code, string name)
    {
      this.Code = code;
      this.Name = name;
    }
  }
}

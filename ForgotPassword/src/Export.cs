/// <summary>
/// The page's logger: ImportXmlData.WriteToLog(function, message) under the name the page uses.
/// </summary>
public class Export : PasswordPolicyCL.ImportXmlData
{
}

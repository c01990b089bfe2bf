/*
 * Finds and reads the sync agent's paths.txt, turning its tag=value lines into path settings and
 * publishing the work-order and XML output folders as static properties. The static constructor
 * runs once before the type is first used. It calls LoadFrom on the agent folder under Program
 * Files, or falls back to a desktop folder for AlmeTraXmlDir when that folder is absent. LoadFrom
 * fills a fresh instance through ParseLine, copies its expanded customer folders into the statics,
 * and hands the expanded user properties path to WOFData. Stored values keep their {token}
 * prefixes until ExpandPathConstant resolves them on read.
 */
using System;
using System.Linq;
using System.IO;

namespace EVTARA.FIT.FiberChek.BT
{
  public class SyncAgentPaths
  {
    /// <summary>
    /// Any exception from the lookup or the load is logged, not rethrown, so the statics can stay
    /// null. If the agent folder exists but has no paths.txt, AlmeTraXmlDir also stays null.
    /// </summary>
    static SyncAgentPaths()
    {
      try
      {
        string dir = Path.Combine(DotNetCommons.Folders.ProgramFiles, FCProEnvironment.SyncAgentPath);
        
        if (Directory.Exists(dir))
          LoadFrom(dir);
        else
          AlmeTraXmlDir = Path.Combine(DotNetCommons.Folders.Desktop, "FCPro AlmeTra Xml Output");

      }
      catch (Exception e)
      {
        FCProCore.Logger.Error(e);
      }
    }

    /// <summary>
    /// Returns null when the folder or its paths.txt is missing, leaving the statics untouched.
    /// Otherwise it returns the parsed instance after overwriting WOFDir and AlmeTraXmlDir, so a
    /// later call replaces the values set by an earlier one.
    /// </summary>
    public static SyncAgentPaths LoadFrom(string folder)
    {
      SyncAgentPaths retVal = null;

			if (Directory.Exists(folder))
			{
				string pathsFile = Path.Combine(folder, "paths.txt");
				if (File.Exists(pathsFile))
				{
					retVal = new SyncAgentPaths();

					using (var reader = File.OpenText(pathsFile))
					{
						string lineToParse = reader.ReadLine();
						while (lineToParse != null)
						{
							// A later line with the same tag overwrites an earlier one, and a line
							// without a known tag is ignored.
							ParseLine(retVal, lineToParse);
							lineToParse = reader.ReadLine();
						}
					}

					// The getters expand through ExpandPathConstant, which throws on null, so
					// paths.txt must define locCustomerWoDir, locCustomerXmlDir and
					// btLocUserProperties for this block to finish. WOFDir is assigned first and
					// keeps its new value if a later step fails.
					WOFDir = retVal.LocCustomerWoDir;

					AlmeTraXmlDir = retVal.LocCustomerXmlDir;

					// update user info as found from the content pointed by the agent's paths.txt...
					var user = retVal.btLocUserProperties;
					WOFData.ParseStaticUserXml(user.ExpandPathConstant());
				}
			}

      return retVal;
    }

    public static string WOFDir { get; private set; }

    public static string AlmeTraXmlDir { get; private set; }
    /// <summary>
    /// Returns the same folder as AlmeTraXmlDir under a second name.
    /// </summary>
    public static string OpenReachXmlDir { get { return AlmeTraXmlDir; } }


    #region PATH TAGS IN PATHS.TXT

    /// <summary>
    /// ParseLine matches each tag exactly and case-sensitively against the text before '=', with no
    /// trimming, so "locLogDir = x" matches no tag.
    /// </summary>
    public const string tagbtLocUserProperties = "btLocUserProperties";

    public const string taglocCustomerWoDir = "locCustomerWoDir";

    public const string taglocConfigsDir = "locConfigsDir";

    public const string taglocLogDir = "locLogDir";

    public const string taglocTxtDir = "locTxtDir";

    public const string taglocWoCopyDir = "locWoCopyDir";

    public const string taglocWoDir = "locWoDir";

    public const string taglocXmlDir = "locXmlDir";

    public const string taglocTmpDir = "locTmpDir";

    public const string taglocAgentProps = "locAgentProps";

    public const string taglocCustomerTxtDir = "locCustomerTxtDir";

    public const string taglocCustomerXmlDir = "locCustomerXmlDir";

    public const string taglocTestSetLicenseDir = "locTestSetLicenseDir";

    public const string taglocFirmwareTxt = "locFirmwareTxt";

    public const string taglocScriptsTxt = "locScriptsTxt";

    public const string taglocScriptsDir = "locScriptsDir";

    public const string tagoverrideParams = "overrideParams";

    #endregion

    #region P A T H   R E L A T E D   M E M B E R S

    /// <summary>
    /// Kept as read from paths.txt, and LoadFrom expands it before passing it on.
    /// </summary>
    public string btLocUserProperties { get; private set; }

    /// <summary>
    /// Where to transfer the WOF data to
    /// </summary>
    public string LocCustomerWoDir { get { return SyncAgentPathsExtension.ExpandPathConstant(locCustomerWoDir); } private set { locCustomerWoDir = value; } }

    /// <summary>
    /// where to look for or to transfer the auto-generated xml files
    /// </summary>
    public string LocCustomerXmlDir { get { return SyncAgentPathsExtension.ExpandPathConstant(locCustomerXmlDir); } private set { locCustomerXmlDir = value; } }

    /// <summary>
    /// Store on the side for per acculink and adaptors to work...
    /// </summary>
    string locCustomerWoDir;
    string locCustomerXmlDir;

    /// <summary>
    /// Written only by ParseLine, each holding the raw text with no expansion.
    /// </summary>
    private string locConfigsDir {get;set;}
    private string locLogDir {get;set;}
    private string locTxtDir {get;set;}
    private string locWoCopyDir {get;set;}
    private string locWoDir {get;set;}
    private string locXmlDir {get;set;}
    private string locTmpDir {get;set;}
    private string locAgentProps {get;set;}
    private string locCustomerTxtDir {get;set;}
    private string locTestSetLicenseDir {get;set;}
    private string locFirmwareTxt {get;set;}
    private string locScriptsTxt {get;set;}
    private string locScriptsDir {get;set;}
    private string overrideParams {get;set;}

    #endregion
    static void ParseLine(SyncAgentPaths retVal, string lineToParse)
    {
      // A line is used only when it splits into exactly two tokens, so a value that itself
      // contains '=' is dropped. For example, "locCustomerXmlDir={user.docs}/Xml" sets
      // locCustomerXmlDir to "{user.docs}/Xml".
      if (lineToParse.Contains('='))
      {
        var tokens = lineToParse.Split('=');
        if (tokens.Length == 2)
        {
          string tag = tokens[0];

          switch (tag)
          {
            case tagbtLocUserProperties: retVal.btLocUserProperties = tokens[1]; break;
            case taglocCustomerWoDir: retVal.locCustomerWoDir = tokens[1]; break;
            case taglocConfigsDir: retVal.locConfigsDir = tokens[1]; break;
            case taglocLogDir: retVal.locLogDir = tokens[1]; break;
            case taglocTxtDir: retVal.locTxtDir = tokens[1]; break;
            case taglocWoCopyDir: retVal.locWoCopyDir = tokens[1]; break;
            case taglocWoDir: retVal.locWoDir = tokens[1]; break;
            case taglocXmlDir: retVal.locXmlDir = tokens[1]; break;
            case taglocTmpDir: retVal.locTmpDir = tokens[1]; break;
            case taglocAgentProps: retVal.locAgentProps = tokens[1]; break;
            case taglocCustomerTxtDir: retVal.locCustomerTxtDir = tokens[1]; break;
            case taglocCustomerXmlDir: retVal.locCustomerXmlDir = tokens[1]; break;
            case taglocTestSetLicenseDir: retVal.locTestSetLicenseDir = tokens[1]; break;
            case taglocFirmwareTxt: retVal.locFirmwareTxt = tokens[1]; break;
            case taglocScriptsTxt: retVal.locScriptsTxt = tokens[1]; break;
            case taglocScriptsDir: retVal.locScriptsDir = tokens[1]; break;
            case tagoverrideParams: retVal.overrideParams= tokens[1]; break;
          }
        }
      }
    }
  }

  public static class SyncAgentPathsExtension
  {
    /// <summary>
    /// Needed for since the paths file are not properly encoded. This seems to be the hierarchy as far as 
    /// substrings are covered for exact match:
    /// {commonappdata}
    /// {user.docs}
    /// {appdata}
    /// {programfiles}
    /// {userprofile}
    /// 
    /// But since strings are processed from left to right, this list is not exact...
    /// </summary>
    /// <param name="stringToExpand"></param>
    /// <returns></returns>
    public static string ExpandPathConstant(this string stringToExpand)
    {
      string expanded = stringToExpand;

      // Only the first matching prefix is handled, in the order below, and Replace then swaps
      // every occurrence of that one token. A token that is not at the start is left as it is. If
      // Documents resolves to C:\Docs, "{user.docs}/Xml" becomes C:\Docs/Xml and, after the slash
      // conversion, C:\Docs\Xml.
      if (stringToExpand.StartsWith("{commonappdata}"))
        expanded = stringToExpand.Replace("{commonappdata}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
      else if (stringToExpand.StartsWith("{user.docs}"))
        expanded = stringToExpand.Replace("{user.docs}", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
      else if (stringToExpand.StartsWith("{appdata}"))
        expanded = stringToExpand.Replace("{appdata}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
      else if (stringToExpand.StartsWith("{programfiles}"))
        expanded = stringToExpand.Replace("{programfiles}", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
      else if (stringToExpand.StartsWith("{userprofile}"))
        expanded = stringToExpand.Replace("{userprofile}", Environment.GetEnvironmentVariable("userprofile"));

      // Turns every forward slash into a backslash, so the result uses Windows separators whether
      // or not a token was expanded.
      return expanded.Replace('/', '\\');
    }
  }
}

// Build step of FiberChekMobile.csproj: makes the app's Resource class from its resource files, as Xamarin.Android
// does: aapt (file names lower-cased, as aapt wants them) gives R.java; its ids become the constants of Resource.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

public class ResourceClass : Task
{
    [Required] public string ResourcesDir { get; set; }
    [Required] public string Manifest { get; set; }
    [Required] public string FrameworkRes { get; set; }
    [Required] public string WorkDir { get; set; }
    [Required] public string Namespace { get; set; }
    [Required] public string OutputFile { get; set; }

    public override bool Execute()
    {
        var res = Path.Combine(WorkDir, "res");
        var gen = Path.Combine(WorkDir, "gen");
        if (Directory.Exists(res))
            Directory.Delete(res, true);
        Directory.CreateDirectory(gen);
        var names = new Dictionary<string, string>();
        foreach (var file in Directory.GetFiles(ResourcesDir, "*", SearchOption.AllDirectories))
        {
            var folder = Path.GetFileName(Path.GetDirectoryName(file));
            var kind = folder.Split('-')[0];
            var name = Path.GetFileName(file).Split('.')[0];
            names[kind + "/" + name.ToLowerInvariant()] = name;
            var copy = Path.Combine(res, folder, Path.GetFileName(file).ToLowerInvariant());
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        var aapt = Process.Start(new ProcessStartInfo("aapt", string.Format("package -f -m -J \"{0}\" -M \"{1}\" -S \"{2}\" -I \"{3}\"", gen, Manifest, res, FrameworkRes))
        {
            UseShellExecute = false,
            RedirectStandardError = true,
        });
        var errors = aapt.StandardError.ReadToEnd();
        aapt.WaitForExit();
        if (aapt.ExitCode != 0)
        {
            Log.LogError("aapt: " + errors);
            return false;
        }
        var java = File.ReadAllText(Directory.GetFiles(gen, "R.java", SearchOption.AllDirectories).Single());
        var cs = new StringBuilder();
        cs.AppendLine("// Made by the build from Resources/ (see Build/ResourceClass.cs): do not edit.");
        cs.AppendLine("namespace " + Namespace);
        cs.AppendLine("{");
        cs.AppendLine("    public partial class Resource");
        cs.AppendLine("    {");
        foreach (Match type in Regex.Matches(java, @"public static final class (\w+) \{(.*?)\}", RegexOptions.Singleline))
        {
            var kind = type.Groups[1].Value;
            var name = kind == "attr" ? "Attribute" : kind == "bool" ? "Boolean" : char.ToUpperInvariant(kind[0]) + kind.Substring(1);
            cs.AppendLine("        public partial class " + name);
            cs.AppendLine("        {");
            foreach (Match field in Regex.Matches(type.Groups[2].Value, @"public static final int (\w+)=(0x[0-9a-f]+);"))
            {
                string original;
                if (!names.TryGetValue(kind + "/" + field.Groups[1].Value, out original))
                    original = field.Groups[1].Value;
                cs.AppendLine("            public const int " + original + " = " + Convert.ToInt32(field.Groups[2].Value, 16) + ";");
            }
            cs.AppendLine("        }");
        }
        cs.AppendLine("        public partial class Boolean { }");
        cs.AppendLine("        public class Bool : Boolean");
        cs.AppendLine("        {");
        cs.AppendLine("        }");
        cs.AppendLine("    }");
        cs.AppendLine("}");
        File.WriteAllText(OutputFile, cs.ToString());
        return true;
    }
}

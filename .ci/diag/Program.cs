// usage: dotnet run --project .ci/diag -- <project.csproj> [--all] [filter-regex]
// --all: the files of the csproj's block of files out of the build are compiled too.
// Prints file(line,col): id: message for every error, declarations and method bodies alike.
// --fixpoint (with --all): removes every file that has an error and compiles again until none is left,
// then prints "OUT<tab>file<tab>first error" for each removed file (.ci/exclude.py uses it).
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

var all = args.Contains("--all");
var fixpoint = args.Contains("--fixpoint");
args = args.Where(a => a != "--all" && a != "--fixpoint").ToArray();
var proj = Path.GetFullPath(args[0]);
var argsFile = Path.GetTempFileName();
var targets = Path.Combine(AppContext.BaseDirectory, "dump.targets");
// The referenced projects are built for real first; the project itself is only evaluated.
Process.Start(new ProcessStartInfo("dotnet", new[] { "msbuild", proj, "-restore", "-nologo", "-v:q",
    "-t:ResolveProjectReferences", "-p:BuildProjectReferences=true" }) { RedirectStandardOutput = true })!.WaitForExit();
var psi = new ProcessStartInfo("dotnet", new[] { "build", proj, "-nologo", "-v:q", "-p:ProvideCommandLineArgs=true",
    "-p:SkipCompilerExecution=true", "-p:CustomAfterMicrosoftCommonTargets=" + targets, "-p:DiagArgsFile=" + argsFile,
    "-p:BuildProjectReferences=false", "-p:IncludeAll=" + (all ? "true" : "false") }) { RedirectStandardOutput = true };
var p = Process.Start(psi)!; p.StandardOutput.ReadToEnd(); p.WaitForExit();
var cscArgs = File.ReadAllLines(argsFile).Where(l => l.Length > 0).ToArray();
var dir = Path.GetDirectoryName(proj)!;
var cl = CSharpCommandLineParser.Default.Parse(cscArgs, dir, null);
var trees = cl.SourceFiles.AsParallel().Select(f => CSharpSyntaxTree.ParseText(File.ReadAllText(f.Path), cl.ParseOptions, f.Path)).ToList();
var refs = cl.MetadataReferences.Select(r => MetadataReference.CreateFromFile(r.Reference)).ToList();
var comp = CSharpCompilation.Create("diag", trees, refs, cl.CompilationOptions);
string Describe(Diagnostic d)
{
    var pos = d.Location.GetLineSpan();
    var file = pos.Path.Length > 0 ? Path.GetRelativePath(dir, pos.Path) : "";
    return $"{file}({pos.StartLinePosition.Line + 1},{pos.StartLinePosition.Character + 1}): {d.Id}: {d.GetMessage()}";
}
if (fixpoint)
{
    var reasons = new SortedDictionary<string, string>(StringComparer.Ordinal);
    while (true)
    {
        var bad = comp.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error && d.Location.SourceTree != null)
            .GroupBy(d => d.Location.SourceTree!).ToList();
        if (bad.Count == 0) break;
        foreach (var g in bad) reasons[Path.GetRelativePath(dir, g.Key.FilePath)] = Describe(g.First());
        comp = comp.RemoveSyntaxTrees(bad.Select(g => g.Key));
        Console.Error.WriteLine($"fixpoint: {bad.Count} more files out");
    }
    foreach (var (file, why) in reasons) Console.WriteLine($"OUT\t{file}\t{why}");
    return;
}
var filter = args.Length > 1 ? new Regex(args[1]) : null;
foreach (var d in comp.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error))
{
    var line = Describe(d);
    if (filter == null || filter.IsMatch(line)) Console.WriteLine(line);
}

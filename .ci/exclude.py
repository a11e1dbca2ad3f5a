#!/usr/bin/env python3
"""Recompute a project's block of first-commit files that do not compile yet.

usage: python3 .ci/exclude.py <project.csproj> [--keep]

The README's list of the files out of the build, with the first error of each, is rewritten
for that project too.

Starts from every file in (or, with --keep, from the current block), builds, moves each file
that has a compile error into the block, and repeats until the project builds. The block lies
between the BEGIN/END comments of the csproj, one <Compile Remove> line per file.
"""
import os, re, subprocess, sys

BEGIN = "<!-- BEGIN first-commit files not in the build yet"
END = "<!-- END first-commit files not in the build yet -->"
ERR = re.compile(r"^\s*(/[^(]+\.cs)\(\d+,\d+\): error (CS\d+): (.*?)(?: \[/.*\])?$")
README_BEGIN = "<!-- BEGIN files out of the build: %s -->"
README_END = "<!-- END files out of the build: %s -->"


def read_block(text):
    head, rest = text.split(BEGIN, 1)
    mid, tail = rest.split(END, 1)
    return head, mid, tail, set(re.findall(r'<Compile Remove="([^"]+)"', mid))


def write_block(path, files):
    text = open(path).read()
    head, mid, tail, _ = read_block(text)
    first = mid.split("\n", 1)[0]
    lines = "".join('    <Compile Remove="%s" />\n' % f for f in sorted(files))
    open(path, "w").write(head + BEGIN + first + "\n  <ItemGroup Condition=\"'$(IncludeAll)' != 'true'\">\n" + lines + "  </ItemGroup>\n  " + END + tail)


def main():
    proj = os.path.abspath(sys.argv[1])
    pdir = os.path.dirname(proj)
    removed = read_block(open(proj).read())[3] if "--keep" in sys.argv else set()
    reasons = {}
    if "--keep" not in sys.argv:
        # One in-process pass of the compiler (.ci/diag --fixpoint) finds most of the block at once;
        # the build rounds below then only confirm it.
        diag = os.path.join(os.path.dirname(os.path.abspath(__file__)), "diag")
        out = subprocess.run(["dotnet", "run", "--project", diag, "--", proj, "--all", "--fixpoint"],
                             capture_output=True, text=True).stdout
        for line in out.splitlines():
            parts = line.split("\t")
            if len(parts) == 3 and parts[0] == "OUT" and parts[1].startswith("src"):
                removed.add(parts[1])
                m = re.match(r"[^:]*: (CS\d+): (.*)$", parts[2])
                if m:
                    reasons[parts[1]] = short_reason(m.group(1), m.group(2))
    write_block(proj, removed)
    subprocess.run(["dotnet", "restore", proj], stdout=subprocess.DEVNULL, check=False)
    for round_no in range(1, 200):
        out = subprocess.run(["dotnet", "build", proj, "--no-restore", "-nologo", "-clp:NoSummary",
                              "-p:BuildProjectReferences=true"], capture_output=True, text=True).stdout
        bad, other = set(), []
        for line in out.splitlines():
            m = ERR.match(line)
            if m and os.path.abspath(m.group(1)).startswith(pdir + os.sep):
                rel = os.path.relpath(os.path.abspath(m.group(1)), pdir)
                bad.add(rel)
                reasons.setdefault(rel, short_reason(m.group(2), m.group(3)))
            elif ": error " in line:
                other.append(line.strip())
        bad -= removed
        print("round %d: %d more files out" % (round_no, len(bad)), flush=True)
        if not bad:
            for line in sorted(set(other))[:20]:
                print(line)
            break
        removed |= bad
        write_block(proj, removed)
    total = sum(1 for r, _, fs in os.walk(os.path.join(pdir, "src")) for f in fs if f.endswith(".cs"))
    print("%s: %d of %d files out of the build" % (os.path.basename(proj), len(removed), total))
    write_readme(os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "README.md"),
                 os.path.basename(proj), removed, reasons, total)


def short_reason(code, message):
    """The error code and the names the message quotes, e.g. "CS0246 'ValueOptions'"."""
    names = re.findall(r"'([^']+)'", message)
    return "%s %s" % (code, ", ".join("'%s'" % n for n in names[:2]) if names else message[:80])


def write_readme(path, name, removed, reasons, total):
    """Rewrites the project's section of the README: each file out of the build and its first error."""
    begin, end = README_BEGIN % name, README_END % name
    text = open(path).read() if os.path.exists(path) else ""
    if begin in text:
        for f, why in re.findall(r"^- `([^`]+)`: (.*)$", text.split(begin)[1].split(end)[0], re.M):
            reasons.setdefault(f, why)
    rows = "".join("- `%s`: %s\n" % (f, reasons.get(f, "(kept out by --keep)").replace("|", "/")) for f in sorted(removed))
    section = "%s\n%s: %d of %d first-commit files out of the build.\n\n%s%s" % (begin, name, len(removed), total, rows, end)
    if begin in text:
        text = text.split(begin)[0] + section + text.split(end, 1)[1]
    else:
        text = text.rstrip("\n") + "\n\n" + section + "\n"
    open(path, "w").write(text)


if __name__ == "__main__":
    main()

// Stand-in for the product's setup program, which a full update downloads and starts with
// "/sp- /verysilent". It installs nothing: it appends its arguments to BelrirelSetup.log in the
// temp folder, so a run can see that it was started. Built by Setup.csproj into
// virtu-version/files.
using System;
using System.IO;

class Setup
{
    static void Main(string[] args)
    {
        string log = Path.Combine(Path.GetTempPath(), "BelrirelSetup.log");
        File.AppendAllText(log, DateTime.Now + " setup started: " + string.Join(" ", args) + Environment.NewLine);
    }
}

using System;
using INIWrap;

// Usage: FILE SECTION KEY [VALUE]. Lists the sections of FILE and KEY in each SECTION; with VALUE,
// sets KEY in the first SECTION and saves FILE.
INIparser ini = new INIparser(args[0]);
for (int n = 0; n < ini.Count; n++)
    Console.WriteLine(n + ": " + ini.SecString(n));
int sections = ini.SectionNum(args[1]);
Console.WriteLine("[" + args[1] + "] sections: " + sections);
for (int i = 1; i <= sections; i++)
    Console.WriteLine("[" + args[1] + "] " + i + " at " + ini.SectionPin(args[1], i) + ": " + args[2] + "=" + ini.key(args[2], 0, args[1], i, ""));
if (args.Length > 3) {
    ini.key(args[2], 0, args[1], 0, args[3]);
    ini.Dump(args[0]);
}

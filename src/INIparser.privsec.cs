namespace INIWrap {
    public unsafe partial class INIparser {
        // The name of section number, 0-based, as a native string that Free releases; null outside.
        private std.NativeString* privsec(std.NativeIniDictionary* d, int number) {
            var sections = Module1.dictionaries[d->index];
            if (number < 0 || number >= sections.Count)
                return null;
            std.NativeString* p = (std.NativeString*)Module1.@new(sizeof(std.NativeString));
            p->text = Module1.Ansi(sections[number].name);
            made.Add((System.IntPtr)p);
            return p;
        }
    }
}

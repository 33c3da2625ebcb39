using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace std {
    // A native string: its own copy of a C string.
    public unsafe struct NativeString {
        public sbyte* text;
    }

    // A native dictionary: the index of its sections in Module1, then the begin and end of its
    // section table, 4 bytes a section, which INIparser.Count reads.
    public struct NativeIniDictionary {
        public int index;
        public int begin;
        public int end;
    }
}

namespace INIWrap {
    // The native INI dictionary that INIparser wraps.
    public static unsafe class Module1 {
        internal class Section {
            public string name;
            public List<string> keys = new List<string>();
            public List<string> values = new List<string>();

            public Section(string name) {
                this.name = name;
            }
        }

        // The sections of every dictionary, in file order.
        internal static readonly List<List<Section>> dictionaries = new List<List<Section>>();

        public static void* @new(int size) {
            return Marshal.AllocHGlobal(size).ToPointer();
        }

        public static void delete(void* p) {
            Marshal.FreeHGlobal((System.IntPtr)p);
        }

        // Builds a native string at p from a copy of the C string s.
        public static std.NativeString* privstring(std.NativeString* p, sbyte* s) {
            int length = 0;
            while (s[length] != 0)
                length++;
            p->text = (sbyte*)@new(length + 1);
            System.Buffer.MemoryCopy(s, p->text, length + 1, length + 1);
            return p;
        }

        // Frees a native string and its text.
        public static void privfree(std.NativeString* p) {
            if (p != null)
                delete(p->text);
            delete(p);
        }

        public static sbyte* privchar(std.NativeString* p) {
            return (p == null) ? null : p->text;
        }

        // A new C string, which the caller owns.
        internal static sbyte* Ansi(string s) {
            return (sbyte*)Marshal.StringToHGlobalAnsi(s).ToPointer();
        }

        public static std.NativeIniDictionary* iniparser_new(sbyte* filename) {
            string[] lines = File.ReadAllLines(new string(filename));
            std.NativeIniDictionary* d = (std.NativeIniDictionary*)@new(sizeof(std.NativeIniDictionary));
            *d = new std.NativeIniDictionary { index = dictionaries.Count };
            dictionaries.Add(new List<Section>());
            Section section = null;
            foreach (string raw in lines) {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line == "" || line[0] == ';' || line[0] == '#')
                    continue;
                if (line[0] == '[' && line[line.Length - 1] == ']')
                    section = Add(d, line.Substring(1, line.Length - 2));
                else if (equals >= 0) {
                    // A key before any header goes into a section named "".
                    if (section == null)
                        section = Add(d, "");
                    section.keys.Add(line.Substring(0, equals).Trim());
                    section.values.Add(line.Substring(equals + 1).Trim());
                }
            }
            return d;
        }

        // Appends a section and moves the end of the section table. Its offsets start at 4, so
        // that begin is 0 only while the table is empty.
        private static Section Add(std.NativeIniDictionary* d, string name) {
            List<Section> sections = dictionaries[d->index];
            sections.Add(new Section(name));
            d->begin = 4;
            d->end = d->begin + 4 * sections.Count;
            return sections[sections.Count - 1];
        }

        public static void iniparser_dump_ini(std.NativeIniDictionary* d, sbyte* filename) {
            List<string> lines = new List<string>();
            foreach (Section section in dictionaries[d->index]) {
                lines.Add("[" + section.name + "]");
                for (int i = 0; i < section.keys.Count; i++)
                    lines.Add(section.keys[i] + "=" + section.values[i]);
            }
            File.WriteAllLines(new string(filename), lines);
        }

        public static int iniparser_secnum(std.NativeIniDictionary* d, sbyte* section) {
            string name = new string(section);
            return dictionaries[d->index].FindAll(s => s.name == name).Count;
        }

        // The 0-based position of the instance-th section of that name, counting from 1, or -1.
        public static int iniparser_secpin(std.NativeIniDictionary* d, sbyte* section, ushort instance) {
            return Pin(dictionaries[d->index].ConvertAll(s => s.name), new string(section), instance);
        }

        // The position of the instance-th entry equal to name, counting from 1, or -1.
        private static int Pin(List<string> names, string name, int instance) {
            for (int i = 0; i < names.Count; i++)
                if (names[i] == name && --instance == 0)
                    return i;
            return -1;
        }

        public static sbyte* iniparser_getkey(std.NativeIniDictionary* d, sbyte* key, sbyte* section) {
            return iniparser_getkey(d, key, 1, section, 1);
        }

        public static sbyte* iniparser_getkey(std.NativeIniDictionary* d, sbyte* key, sbyte* section, ushort instance) {
            return iniparser_getkey(d, key, 1, section, instance);
        }

        public static sbyte* iniparser_getkey(std.NativeIniDictionary* d, sbyte* key, ushort keyinstance, sbyte* section) {
            return iniparser_getkey(d, key, keyinstance, section, 1);
        }

        // The value getkey returned last, freed at its next call.
        private static sbyte* lastValue;

        // The value's C string, or null where that section instance or key instance is absent.
        public static sbyte* iniparser_getkey(std.NativeIniDictionary* d, sbyte* key, ushort keyinstance, sbyte* section, ushort instance) {
            int pin = iniparser_secpin(d, section, instance);
            if (pin < 0)
                return null;
            Section found = dictionaries[d->index][pin];
            int entry = Pin(found.keys, new string(key), keyinstance);
            delete(lastValue);
            return lastValue = (entry < 0) ? null : Ansi(found.values[entry]);
        }

        public static void iniparser_setkey(std.NativeIniDictionary* d, sbyte* key, sbyte* section, sbyte* value) {
            iniparser_setkey(d, key, 1, section, 1, value);
        }

        public static void iniparser_setkey(std.NativeIniDictionary* d, sbyte* key, sbyte* section, ushort instance, sbyte* value) {
            iniparser_setkey(d, key, 1, section, instance, value);
        }

        public static void iniparser_setkey(std.NativeIniDictionary* d, sbyte* key, ushort keyinstance, sbyte* section, sbyte* value) {
            iniparser_setkey(d, key, keyinstance, section, 1, value);
        }

        // Replaces that key instance's value; an absent key is appended to the section, and an
        // absent section to the dictionary.
        public static void iniparser_setkey(std.NativeIniDictionary* d, sbyte* key, ushort keyinstance, sbyte* section, ushort instance, sbyte* value) {
            int pin = iniparser_secpin(d, section, instance);
            Section found = (pin < 0) ? Add(d, new string(section)) : dictionaries[d->index][pin];
            int entry = Pin(found.keys, new string(key), keyinstance);
            if (entry < 0) {
                found.keys.Add(new string(key));
                found.values.Add(new string(value));
            }
            else
                found.values[entry] = new string(value);
        }
    }
}

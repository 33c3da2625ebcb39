/*
 * Wraps a native INI dictionary for managed callers. The constructor parses a file into the
 * dictionary pointer held in mainINI, and every other member reads, changes, counts or writes out
 * that same dictionary. Managed strings become native string objects before each native call.
 * ToChar records each one in a shared list, and Free releases the whole list once the call's
 * result is in hand. The key method picks among get and set overloads from its instance arguments,
 * and Dump writes the dictionary to a file.
 */
using System;
using System.Collections.Generic;

namespace INIWrap {
    public unsafe partial class INIparser {
        /// <summary>
        /// Pointer to the native dictionary. Only the constructor assigns it; every other member
        /// passes it to native calls or reads its begin and end fields.
        /// </summary>
        private unsafe std.NativeIniDictionary* mainINI;
        // The native strings made for this call, which Free releases.
        private List<IntPtr> made = new List<IntPtr>();

        /// <summary>
        /// Converts a managed string to a native string for the parser. The native object is
        /// allocated with 28 bytes, and a null allocation gives a null result. Free releases it.
        /// </summary>
        private unsafe std.NativeString* ToChar(string s) {
            // The ANSI copy is needed only while privstring builds the native object, and the
            // finally block deletes it whether construction succeeds or throws.
            sbyte* arg = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(s).ToPointer();

            std.NativeString* p1 = (std.NativeString*)Module1.@new(28);
            // Recorded before construction so that Free later releases it. If construction throws,
            // the catch removes it again and deletes the raw block instead.
            made.Add((IntPtr)p1);
            try {
                // A null allocation yields null without calling privstring. Callers get
                // privstring's return value, not p1.
                return (p1 == null) ? null : Module1.privstring(p1, arg);
            }
            catch {
                made.Remove((IntPtr)p1);
                Module1.delete(p1);
                throw;
            }
            finally {
                Module1.delete(arg);
            }
        }

        // Frees the native strings made for this call and hands on its result.
        private T Free<T>(T result) {
            // C# evaluates the argument first, so a call like Free(new string(...)) finishes the
            // native call and copies its char data into a managed string before any native string
            // here is released.
            foreach (IntPtr p in made)
                Module1.privfree((std.NativeString*)p);
            // Clearing the shared list keeps the next call from releasing the same pointers again.
            made.Clear();
            return result;
        }

        /// <summary>
        /// Converts the file name the same way as ToChar but outside the shared list. It hands the
        /// char data to iniparser_new and frees the native string in the finally block, whether
        /// parsing succeeds or throws.
        /// </summary>
        public INIparser (string filename) {
            // We open file
            sbyte* arg = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(filename).ToPointer();
            std.NativeString* p2 = (std.NativeString*)Module1.@new(28);
            std.NativeString* fileopened;
            try {
                fileopened = (p2 == null) ? null : Module1.privstring(p2, arg);
            }
            catch {
                Module1.delete(p2);
                throw;
            }
            Module1.delete(arg);
            try {
                mainINI = Module1.iniparser_new(Module1.privchar(fileopened));
            }
            finally {
                Module1.privfree(fileopened);
            }
        }

        /// <summary>
        /// Writes mainINI to the named file through iniparser_dump_ini. Each native path made here
        /// is released with privfree right after its use, and the dump's path is freed even if the
        /// dump throws.
        /// </summary>
        public void Dump(string filename) {
            // We open file
            sbyte* arg = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(filename).ToPointer();
            std.NativeString* p2 = (std.NativeString*)Module1.@new(28);
            std.NativeString* filepath2;
            try {
                filepath2 = (p2 == null) ? null : Module1.privstring(p2, arg);
            }
            catch {
                Module1.delete(p2);
                throw;
            }
            Module1.delete(arg);
            Module1.privchar(filepath2);
            Module1.privfree(filepath2);

            std.NativeString* filepath3;
            sbyte* arg2 = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(filename).ToPointer();
            std.NativeString* p4 = (std.NativeString*)Module1.@new(28);
            try {
                filepath3 = (p4 == null) ? null : Module1.privstring(p4, arg2);
            }
            catch {
                Module1.delete(p4);
                throw;
            }
            Module1.delete(arg2);
            try {
                Module1.iniparser_dump_ini(mainINI, Module1.privchar(filepath3));
            }
            finally {
                Module1.privfree(filepath3);
            }
        }

        /// <summary>
        /// An empty value means read; any other value means write. For keyinstance and instance, 0
        /// leaves that instance out, and a positive number is cast to ushort and passed. So
        /// keyinstance 2 with instance 0 reads through getkey(keyname, 2, section), and 70000 would
        /// be passed as 4464. A negative instance matches no branch.
        /// </summary>
        unsafe public string key(string keyname, int keyinstance, string section, int instance, string value) {
            if (value == "")
            {
                if (keyinstance == 0)
                {
                    if (instance == 0)
                    {
                        //Value without key instance or keyname instance
                        return Free(new string(Module1.iniparser_getkey(mainINI, Module1.privchar(ToChar(keyname)), Module1.privchar(ToChar(section)))));
                    }
                    else if (instance > 0)
                    {
                        //Value with instance
                        return Free(new string(Module1.iniparser_getkey(mainINI, Module1.privchar(ToChar(keyname)), Module1.privchar(ToChar(section)), (ushort)instance)));
                    }
                }
                else if (keyinstance > 0)
                {
                    if (instance == 0)
                    {
                        //Value with key instance
                        return Free(new string(Module1.iniparser_getkey(mainINI, Module1.privchar(ToChar(keyname)), (ushort)keyinstance, Module1.privchar(ToChar(section)))));
                    }
                    else if (instance > 0)
                    {
                        //Value with key instance and keyname instance
                        return Free(new string(Module1.iniparser_getkey(mainINI, Module1.privchar(ToChar(keyname)), (ushort)keyinstance, Module1.privchar(ToChar(section)), (ushort)instance)));
                    }
                }
            }
            else if (value != "")
            {
                if (keyinstance == 0)
                {
                    if (instance == 0)
                    {
                        //Set value without key instance or keyname instance
                        Module1.iniparser_setkey(mainINI, Module1.privchar(ToChar(keyname)), Module1.privchar(ToChar(section)), Module1.privchar(ToChar(value)));
                    }
                    else if (instance > 0)
                    {
                        //Set value with instance
                        Module1.iniparser_setkey(mainINI, Module1.privchar(ToChar(keyname)), Module1.privchar(ToChar(section)), (ushort)instance, Module1.privchar(ToChar(value)));
                    }
                }
                else if (keyinstance > 0)
                {
                    if (instance == 0)
                    {
                        //Set value with key instance
                        Module1.iniparser_setkey(mainINI, Module1.privchar(ToChar(keyname)), (ushort)keyinstance, Module1.privchar(ToChar(section)), Module1.privchar(ToChar(value)));
                    }
                    else if (instance > 0)
                    {
                        //Set value with key instance and keyname instance
                        Module1.iniparser_setkey(mainINI, Module1.privchar(ToChar(keyname)), (ushort)keyinstance, Module1.privchar(ToChar(section)), (ushort)instance, Module1.privchar(ToChar(value)));
                    }
                }
            }


             // Reached after every write and whenever a negative instance matches no branch. Free
             // still releases any strings a write made.
             return Free("");
        }

        //Return number of sections.
        public ushort Count {
            get {
                // A begin of 0 counts as an empty dictionary. Otherwise the byte distance from
                // begin to end, shifted right by 2, gives the count: begin 1000 and end 1012 give
                // 3. Counts above 65535 wrap in the ushort cast.
                int begin = mainINI->begin;
                int length;
                if (begin == 0)
                    length = 0;
                else
                    length = (mainINI->end - begin) >> 2;
                return (ushort)length;
            }
        }

        unsafe public Int32 SectionNum(string section) {
            // Returns iniparser_secnum's result after releasing the native section string.
            return Free(Module1.iniparser_secnum(mainINI, Module1.privchar(ToChar(section))));
        }

        /// <summary>
        /// The instance is cast to ushort, so 65537 is passed as 1.
        /// </summary>
        unsafe public Int32 SectionPin(string section, int instance) {
            return Free(Module1.iniparser_secpin(mainINI, Module1.privchar(ToChar(section)), (ushort)instance));
        }

        unsafe public string SecString(int number) {
            // The string from privsec is not made by ToChar. Free therefore releases only what is
            // already in the list and returns the managed copy.
            return Free(new string(Module1.privchar(privsec(mainINI, number))));
        }

    }
}

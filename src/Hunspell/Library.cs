/*
 * Loads a native Hunspell library from the assembly's directory once per process. It binds five of
 * its exports as cdecl delegates and creates one spell engine from the en_US affix and dictionary
 * files beside it. The public static methods check their argument and forward to that single
 * Instance, which locks on itself around each call into the engine handle. Suggestions are copied
 * from the engine's native string array into a managed list, and the array is handed back for
 * release. The finalizer uninitializes the engine before unloading the library.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace MelnoTec.SpellSharp.Hunspell
{
    public class Library
    {
        /// <summary>
        /// Built by the static initializer on first use of Library; if the constructor throws, that
        /// use fails with TypeInitializationException, and so does every later use in the process.
        /// </summary>
        private static Instance singleton = new Instance();


        private class Instance
        {
            private IntPtr unmanagedLibrary;


            private SpellEngine_Initialize      spellEngine_Initialize;
            private SpellEngine_Uninitialize    spellEngine_Uninitialize;
            private SpellEngine_Spell           spellEngine_Spell;
            private SpellEngine_Suggest         spellEngine_Suggest;
            private SpellEngine_FreeSuggestions spellEngine_FreeSuggestions;


            /// <summary>
            /// Engine handle from hunspell_initialize, passed as the first argument of every other
            /// engine call.
            /// </summary>
            private IntPtr unmanagedSpellEngine;


            [DllImport("kernel32.dll", SetLastError = true)]
            private static extern IntPtr LoadLibrary(String fileName);


            [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true, CharSet = CharSet.Ansi)]
            private static extern IntPtr GetProcAddress(IntPtr hModule, String procName);


            [DllImport("kernel32.dll")]
            [return : MarshalAs(UnmanagedType.Bool)]
            private static extern Boolean FreeLibrary(IntPtr hModule);


            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources", Justification="The finalizer will unload the unmanaged library.")]
            public Instance()
            {
                // The DLL and both dictionary files are found relative to the directory of the
                // assembly holding Library, not the working directory.
                String currentPath  = Path.GetDirectoryName(typeof(Library).Assembly.Location);
                String libraryPath  = Path.Combine(currentPath, "Hunspellv1.1.4.dll");


                // This is to comply with CA2006 so that it is possible to
                // verify using the final state of resources if the
                // library is loaded or not.
                unmanagedLibrary = LoadLibrary(libraryPath);

                if (unmanagedLibrary == IntPtr.Zero)
                {
                    // SetLastError on the LoadLibrary import is what makes GetLastWin32Error
                    // report the loader's error code here.
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }


                // All five exports are bound before the engine is initialized; a missing export
                // throws Win32Exception from GetFunction.
                spellEngine_Initialize      = GetFunction<SpellEngine_Initialize>(unmanagedLibrary      ,"hunspell_initialize");
                spellEngine_Uninitialize    = GetFunction<SpellEngine_Uninitialize>(unmanagedLibrary    ,"hunspell_uninitialize");
                spellEngine_Spell           = GetFunction<SpellEngine_Spell>(unmanagedLibrary           ,"hunspell_spell");
                spellEngine_Suggest         = GetFunction<SpellEngine_Suggest>(unmanagedLibrary         ,"hunspell_suggest");
                spellEngine_FreeSuggestions = GetFunction<SpellEngine_FreeSuggestions>(unmanagedLibrary,"hunspell_suggest_free");


                unmanagedSpellEngine        = spellEngine_Initialize(Path.Combine(currentPath, "en_US.aff")
                                                                    ,Path.Combine(currentPath, "en_US.dic"));
            }


            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            private delegate IntPtr SpellEngine_Initialize([MarshalAs(UnmanagedType.LPStr)] String affFile
                                                          ,[MarshalAs(UnmanagedType.LPStr)] String dictFile);


            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            private delegate void SpellEngine_Uninitialize(IntPtr handle);


            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            private delegate Boolean SpellEngine_Spell(IntPtr handle
                                                         ,[MarshalAs(UnmanagedType.LPStr)] String word);

            /// <summary>
            /// Returns the suggestion count and writes into suggestions a pointer to that many
            /// native string pointers; the array must go back through FreeSuggestions with the same
            /// count.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            private delegate Int32 SpellEngine_Suggest(IntPtr   handle
                                                      ,[MarshalAs(UnmanagedType.LPStr)] String word
                                                      ,out IntPtr suggestions);


            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            private delegate Int32 SpellEngine_FreeSuggestions(IntPtr   handle
                                                              ,IntPtr   suggestions
                                                              ,Int32    suggestLength);


            ~Instance()
            {
                // The engine is released before the library is unloaded, because the delegates
                // point into the library's code.
                if (spellEngine_Uninitialize != null && unmanagedSpellEngine != IntPtr.Zero)
                {
                    spellEngine_Uninitialize(unmanagedSpellEngine);
                }

                if (unmanagedLibrary != IntPtr.Zero)
                {
                    FreeLibrary(unmanagedLibrary);
                }
            }


            private static TDelegate GetFunction<TDelegate>(IntPtr library, String functionName)
            {
                // If the library gets unloaded, GetProcAddress will crash (access violation)
                IntPtr function = GetProcAddress(library, functionName);

                if (function == IntPtr.Zero)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }


                // The cast goes through Object because TDelegate has no constraint tying it to
                // Delegate.
                return ((TDelegate)(Object)Marshal.GetDelegateForFunctionPointer(function ,typeof(TDelegate)));
            }


            public Boolean IsSpelledCorrect(String word)
            {
                // Locking on the instance keeps calls from different threads, such as the tagger's
                // thread-pool checks, from using the engine handle at once.
                lock (this)
                {
                    return spellEngine_Spell(unmanagedSpellEngine, word);
                }
            }


            public IEnumerable<String> DetermineSuggestions(String word)
            {
                List<String>    result      = new List<String>();
                IntPtr          suggestions = IntPtr.Zero;
                Int32           suggestCount = 0;


                try
                {
                    lock (this)
                    {
                        suggestCount = spellEngine_Suggest(unmanagedSpellEngine, word, out suggestions);
                    }


                    for (Int32 i = 0; i < suggestCount; ++i)
                    {
                        // Each slot is pointer-sized: with a count of 3 in a 64-bit process the
                        // reads are at offsets 0, 8 and 16.
                        IntPtr suggestion = Marshal.ReadIntPtr(suggestions, i * IntPtr.Size);


                        // PtrToStringAnsi copies the text, so the managed strings stay valid after
                        // the native array is freed.
                        result.Add(Marshal.PtrToStringAnsi(suggestion));
                    }
                }
                finally
                {
                    // Runs even if reading the array throws; nothing is freed when the engine left
                    // the pointer at zero.
                    lock (this)
                    {
                        if (suggestions != IntPtr.Zero)
                        {
                            spellEngine_FreeSuggestions(unmanagedSpellEngine, suggestions, suggestCount);
                        }
                    }
                }


                return result;
            }
        }


        public static Boolean IsSpelledCorrect(String word)
        {
            // An empty word is rejected too, with ArgumentNullException, before any engine call.
            if (String.IsNullOrEmpty(word))
            {
                throw new ArgumentNullException("word");
            }


            return singleton.IsSpelledCorrect(word);
        }


        public static IEnumerable<String> DetermineSuggestions(String word)
        {
            if (String.IsNullOrEmpty(word))
            {
                throw new ArgumentNullException("word");
            }


            // Returns the fully built list, so the caller's enumeration does not touch the engine.
            return singleton.DetermineSuggestions(word);
        }
    }
}

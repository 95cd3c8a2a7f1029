/*
 * Pins down which words the C# processor hands to the spelling check. These are the names of
 * declared types, members, parameters, locals, untyped lambda parameters and query range
 * variables, split at case changes, plus the words of comments and string literals, in source
 * order. Keywords, referenced types, called or accessed names, numbers and using directives give
 * nothing, and underscores and digits in a name are dropped. The second theory shows that a
 * construct the processor cannot handle costs only the words near it.
 */
using MelnoTec.SpellSharp.InputProcessing;
using Xunit;

namespace MelnoTec.SpellSharp.Tests
{
    public class CSharpProcessorTests
    {
        /// <summary>
        /// Each case pairs a source with its expected words. The class name repeated as a return
        /// type or constructor adds nothing, nor do an extension method's this parameter, __arglist
        /// or a catch clause without a variable.
        /// </summary>
        [Theory]
        [InlineData("class MyClas { void Fone() { } void Gtwo() { } }", "My Clas Fone Gtwo")]
        [InlineData("class MyClas { abstract void Fone(); void Gtwo() { } }", "My Clas Fone Gtwo")]
        [InlineData("class MyClas { int countr = 5; int othr; }", "My Clas countr othr")]
        [InlineData("class MyClas { event EventHandler Chngd { add { } remove { } } int othr; }", "My Clas Chngd othr")]
        [InlineData("class Cls { void M(string x) { switch (x) { case \"strng vlue\": break; default: int dlcl; break; } } }", "Cls M x strng vlue dlcl")]
        [InlineData("class Cust { Cust Prse(int inpt) { } Cust(int ctr) { } int othr; }", "Cust Prse inpt ctr othr")]
        [InlineData("class Cls { void M() { Run((prmone, prmtwo) => Foo(\"helo wrld\")); int locl; } }", "Cls M prmone prmtwo helo wrld locl")]
        [InlineData("class Frst { int fld; } static class Extns { public static void Mthd(this Foo prma) { int locl; } int othr; }", "Frst fld Extns Mthd locl othr")]
        [InlineData("class Frst { void M(__arglist) { } int fld; }", "Frst M fld")]
        [InlineData("class Cls { void M() { int x = (a + Foo(\"helo\")); int locl; } }", "Cls M x helo locl")]
        [InlineData("class Cls { void M() { try { } catch (IOException) { int locl; } int othr; } }", "Cls M locl othr")]
        [InlineData("class Cls { void M() { var q = from itm in lst orderby itm.A, itm.B select itm; int locl; } }", "Cls M q itm locl")]
        [InlineData("class Cls { int _countr2; int othr; }", "Cls countr othr")]
        [InlineData("class Cls { void M() { long x = int.MaxValue; int locl; } }", "Cls M x locl")]
        public void KeepsTheWordsOfSupportedMembers(string text, string expectedWords)
        {
            Assert.Equal(expectedWords, ProcessorTests.Words(ProcessorType.CSharp, text));
        }

        /// <summary>
        /// An explicitly typed lambda parameter, or a lambda whose body is not a call, loses that
        /// lambda's words while the rest of the method and the next class keep theirs; a field with
        /// a missing initializer loses its whole class.
        /// </summary>
        [Theory]
        [InlineData("class Frst { void M() { Run((int typd) => Foo()); int locl; } } class Nxt { int fld; }", "Frst M locl Nxt fld")]
        [InlineData("class Frst { void M() { Run((prm) => a + b); int locl; } } class Nxt { int fld; }", "Frst M locl Nxt fld")]
        [InlineData("class Frst { int fld = ; } class Nxt { int othr; }", "Nxt othr")]
        public void KeepsTheWordsAroundAFailingConstruct(string text, string expectedWords)
        {
            Assert.Equal(expectedWords, ProcessorTests.Words(ProcessorType.CSharp, text));
        }

        [Fact]
        public void SelectsTheNamesCommentsAndStringsOfARealisticFile()
        {
            const string text = @"using System;
using System.Collections.Generic;

namespace Shiping.Ordrs
{
    /// <summary>Keeps the custmer ordrs.</summary>
    public class OrdrBook
    {
        private int countr = 0;
        private readonly List<string> itemNames = new List<string>();

        public event EventHandler Chngd;

        public string Titel { get; set; }

        // Adds an itm to the book.
        public void AddItm(string itmName, int quntity)
        {
            itemNames.Add(itmName);
            countr = countr + quntity;
            switch (itmName)
            {
                case ""speshal"":
                    Notfy(""Speshal itm aded"");
                    break;
                default:
                    int dflt = 1;
                    break;
            }
            itemNames.ForEach((nme) => Notfy(nme));
        }

        /* Raises the chnge evnt. */
        private void Notfy(string messge)
        {
            var handlr = Chngd;
        }
    }

    public enum Stats { Opn, Clsd }
}
";
            // The doc comment gives its text without the summary tags or the full stop, OrdrBook
            // and itmName split as Ordr Book and itm Name, List<string> gives nothing, and Notfy
            // appears only once, from its declaration, not from its two calls.
            Assert.Equal(
                "Shiping Ordrs Keeps the custmer ordrs Ordr Book countr item Names Chngd Titel " +
                "Adds an itm to the book Add Itm itm Name quntity speshal Speshal itm aded dflt nme " +
                "Raises the chnge evnt Notfy messge handlr Stats Opn Clsd",
                ProcessorTests.Words(ProcessorType.CSharp, text));
        }
    }
}

/*
 * Converts strings to and from a reversible text encoding built on a fixed table of 73 character
 * pairs. Codifica upper-cases each character, finds its table position, adds that position to a
 * running total kept modulo 73, and emits the substitute stored at the total. Decodifica reverses
 * this by taking the difference between each encoded character's position and the previous one's.
 * The two methods share only the static table, so changing any entry or its order makes text
 * encoded earlier decode wrongly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Teltano
{
    internal class COD
    {
        /// <summary>
        /// One table entry: a plain character, its substitute, and the entry's index.
        /// </summary>
        private class Dados
        {
            public string original;
            public string destino;
            /// <summary>
            /// Must equal the entry's index in _codigos, because both methods use it directly as a
            /// list index.
            /// </summary>
            public int posicao;
            public Dados(string ori, string dest, int pos)
            {
                this.original = ori;
                this.destino = dest;
                this.posicao = pos;
            }
        }

        /// <summary>
        /// Originals are all distinct and substitutes are all distinct, so a lookup by either side
        /// finds at most one entry; the entry count (73) is the modulus for the running totals.
        /// </summary>
        private static List<Dados> _codigos = new List<Dados>()
        {
            new Dados("A", "!", 0),
            new Dados("B", "@", 1),
            new Dados("C", "#", 2),
            new Dados("D", "$", 3),
            new Dados("E", "%", 4),
            new Dados("F", "&", 5),
            new Dados("G", "*", 6),
            new Dados("H", "(", 7),
            new Dados("I", ")", 8),
            new Dados("J", "_", 9),
            new Dados("K", "+", 10),
            new Dados("L", "=", 11),
            new Dados("M", "§", 12),
            new Dados("N", "{", 13),
            new Dados("O", "}", 14),
            new Dados("P", "[", 15),
            new Dados("Q", "]", 16),
            new Dados("R", ";", 17),
            new Dados("S", ":", 18),
            new Dados("T", ">", 19),
            new Dados("U", "<", 20),
            new Dados("V", "£", 21),
            new Dados("X", "^", 22),
            new Dados("Y", "~", 23),
            new Dados("W", "¢", 24),
            new Dados("Z", "|", 25),
            new Dados("0", "a", 26),
            new Dados("1", "b", 27),
            new Dados("2", "c", 28),
            new Dados("3", "d", 29),
            new Dados("4", "e", 30),
            new Dados("5", "f", 31),
            new Dados("6", "g", 32),
            new Dados("7", "h", 33),
            new Dados("8", "i", 34),
            new Dados("9", "j", 35),
            new Dados("Ç", "k", 36),
            new Dados("-", "l", 37),
            new Dados(";", "m", 38),
            new Dados(" ", "n", 39),
            new Dados("Â", "o", 40),
            new Dados("À", "p", 41),
            new Dados("Á", "q", 42),
            new Dados("Ã", "r", 43),
            new Dados("Ê", "s", 44),
            new Dados("È", "t", 45),
            new Dados("É", "u", 46),
            new Dados("Î", "v", 47),
            new Dados("Ì", "x", 48),
            new Dados("Í", "y", 49),
            new Dados("Õ", "w", 50),
            new Dados("Ô", "z", 51),
            new Dados("Ò", "1", 52),
            new Dados("Ó", "2", 53),
            new Dados("Ü", "3", 54),
            new Dados("Û", "4", 55),
            new Dados("Ú", "5", 56),
            new Dados("Ù", "6", 57),
            new Dados("_", "7", 58),
            new Dados("|", "8", 59),
            new Dados("\\", "9", 60),
            new Dados("/", "0", 61),
            new Dados("&", "-", 62),
            new Dados(",", "?", 63),
            new Dados(".", @"\", 64),
            new Dados("+", "/", 65),
            new Dados("*", "Â", 66),
            new Dados("\"", "À", 67),
            new Dados("{", "Á", 68),
            new Dados("}", "Ã", 69),
            new Dados(":", "Ê", 70),
            new Dados("[", "¹", 71),
            new Dados("]", "²", 72)
        };

        /// <summary>
        /// Example: plain positions 3 then 5 give running totals 3 and 8, so the output is the
        /// substitutes at 3 and 8; positions 70 then 5 give 75, which wraps to 2. Characters absent
        /// from the table after upper-casing are skipped and leave the total unchanged, so the
        /// output can be shorter than the input; an empty input returns an empty string.
        /// </summary>
        internal static string Codifica(string STR)
        {
            int i = 0;
            int posAnterior = 0;
            string final = string.Empty;

            for (i = 0; i < STR.Length; i++)
            {
                string CARA = STR.Substring(i, 1).ToUpper();

                List<Dados> iSel = (from x in _codigos where x.original == CARA select x).ToList<Dados>();
                if (iSel.Count > 0)
                {
                    Dados reg = iSel[0];
                    // The total before adding is at most 72 and a position at most 72, so the sum
                    // is at most 144 and one remainder brings it back into 0..72; a sum of exactly
                    // 73 wraps to 0.
                    posAnterior = posAnterior + reg.posicao;
                    if (posAnterior > _codigos.Count - 1)
                    {
                        Math.DivRem(posAnterior, _codigos.Count, out posAnterior);
                    }
                    reg = _codigos[posAnterior];
                    final = final + reg.destino;
                }
            }
            return final;
        }

        /// <summary>
        /// The output holds only table originals, so letters always come back upper-case; input
        /// characters that are not substitutes are skipped and do not change posAnterior.
        /// </summary>
        internal static string Decodifica(string STR)
        {
            int i = 0;
            int posAnterior = 0;
            string final = string.Empty;

            for (i = 0; i < STR.Length; i++)
            {
                string CARA = STR.Substring(i, 1);
                List<Dados> iSel = (from x in _codigos where x.destino == CARA select x).ToList<Dados>();

                if (iSel.Count > 0)
                {
                    Dados reg = iSel[0];
                    // Same entry as reg, since posicao equals the index.
                    Dados regFinal = _codigos[reg.posicao];
                    // The first decoded character is its raw position, because the encoder's
                    // running total starts at 0.
                    if (string.IsNullOrEmpty(final))
                    {
                        final = final + regFinal.original;
                        posAnterior = regFinal.posicao;
                    }
                    else
                    {
                        // Example: substitute at 2 following one at 70 gives 2 - 70 = -68, and
                        // adding 73 yields 5, the plain position that produced it.
                        int pos = regFinal.posicao - posAnterior;
                        if (pos < 0)
                        {
                            pos = _codigos.Count + pos;
                        }
                        final = final + _codigos[pos].original;
                        posAnterior = regFinal.posicao;
                    }
                }
            }
            return final;
        }
    }
}

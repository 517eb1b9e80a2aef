/*
 * Turns a string of Chinese characters into capitalised pinyin spellings, listing every
 * combination when a character has readings that start with different letters. ParsePinYin looks
 * up each character in GlobalConfig.ChineseWordCaches and yields one ChineseWord per character.
 * That object holds either a single reading or, in Words, one ChineseWord per cached reading.
 * GetWords then walks that list in order and builds the full strings, multiplying the number of
 * results by the reading count at each multi-spelling character.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalteVan.PinyinUtils
{
    internal class ChineseWord
    {
        public int Index { get; set; }
        public char Word { get; set; }

        public char FirstChar { get; set; }
        public string PinYin { get; set; }

        public bool MultipleSpelling { get; set; }

        public ChineseWord[] Words { get; set; }
    }

    internal class ChineseWordParseProvider
    {
        /// <summary>
        /// Each step appends the current character's pinyin to every partial string, so the results
        /// grow as a cartesian product; an empty input list gives an empty list.
        /// </summary>
        internal List<string> GetWords(List<ChineseWord> ChineseWords)
        {
            List<string> stringWords = new List<string>();

            for (int i = 0; i < ChineseWords.Count; i++)
            {
                var wd = ChineseWords[i];
                if (wd.MultipleSpelling)
                {
                    if (stringWords.Count == 0)
                    {
                        for (int j = 0; j < wd.Words.Length; j++)
                        {
                            stringWords.Add(wd.Words[j].PinYin);
                        }
                    }
                    else
                    {
                        // Existing strings vary fastest: with ["Ab","Cd"] and readings X, Y the
                        // result is ["AbX","CdX","AbY","CdY"].
                        var ws = wd.Words.SelectMany(f => stringWords, (w, d) => $"{d}{w.PinYin}");

                        // When the character has no readings, the partial strings are kept
                        // unchanged.
                        if (ws.Count() > 0) stringWords = new List<string>(ws);
                    }
                }
                else
                {
                    if (stringWords.Count == 0)
                    {
                        stringWords.Add(wd.PinYin);
                    }
                    else
                    {
                        for (int j = 0; j < stringWords.Count; j++)
                        {
                            stringWords[j] = $"{stringWords[j]}{wd.PinYin}";
                        }
                    }
                }


            }

            return stringWords;
        }

        internal List<ChineseWord> ParsePinYin(string param = "调节")
        {
            var characters = param.ToArray();

            List<ChineseWord> ChineseWords = new List<ChineseWord>();
            for (int i = 0; i < characters.Length; i++)
            {
                var wordObj = new ChineseWord();
                wordObj.Index = i;
                wordObj.Word = characters[i];

                if (GlobalConfig.ChineseWordCaches.TryGetValue(characters[i].ToString(), out List<string> caches))
                {
                    var fcs = caches.Select(x => x[0]).Distinct().ToList();
                    // Only readings that differ in their first letter make a character
                    // multi-spelling; if all readings share a first letter, only the first cached
                    // reading is used.
                    if ((caches.Count >= 1) && (fcs.Count > 1))
                    {
                        wordObj.MultipleSpelling = true;
                        wordObj.Words = new ChineseWord[caches.Count];

                        for (int j = 0; j < caches.Count; j++)
                        {
                            var wd = new ChineseWord();
                            wd.MultipleSpelling = true;
                            wd.Index = i;
                            wd.Word = characters[i];
                            wd.PinYin = FirstKeyUpper(caches[j]);
                            wd.FirstChar = FirstChar(caches[j]);

                            wordObj.Words[j] = wd;
                        }
                    }
                    else
                    {
                        wordObj.MultipleSpelling = false;
                        wordObj.PinYin = FirstKeyUpper(caches[0]);
                        wordObj.FirstChar = FirstChar(caches[0]);
                    }


                    ChineseWords.Add(wordObj);
                }
                else
                {
                    // Characters missing from the cache stand for themselves: FirstChar keeps the
                    // raw character and PinYin is its upper-cased text.
                    wordObj.FirstChar = characters[i];
                    wordObj.PinYin = FirstKeyUpper(characters[i].ToString());
                    ChineseWords.Add(wordObj);
                }


            }
            // Orders the list by Index, which is the character's position in the input string.
            ChineseWords.Sort(new ExpressionComparer<ChineseWord, int>(f => f.Index));
            return ChineseWords;
        }

        /// <summary>
        /// Upper-cases only the first character and keeps the rest as it is; an empty string throws
        /// because text[0] is out of range.
        /// </summary>
        internal string FirstKeyUpper(string text) => $"{text[0].ToString().ToUpper()}{text.Substring(1, text.Length - 1)}";
        internal char FirstChar(string text) => char.ToUpper(text[0]);
    }
}

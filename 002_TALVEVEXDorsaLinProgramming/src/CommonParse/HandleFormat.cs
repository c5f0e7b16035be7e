/*
 * Normalises source text so candidate answers can be compared as strings. String literals, and for
 * C-style code also char literals, are swapped for numbered marker keys. Runs of spaces are
 * squeezed to one, the single space beside operators and punctuation is dropped, and a matching
 * recovery method swaps the keys back. HandleStringFormat pairs with
 * RecoveryJavaAndCAndCPlusStringFormat, and HandleVBStringFormat pairs with
 * RecoveryVbStringFormat. The caller keeps the dictionaries filled by the first call and passes
 * them to the second, doing its own normalising in between. Because literals are keys while spaces
 * are squeezed, spaces inside literals come back as they were.
 */
using System;
using System.Collections.Generic;
using TALVEVEX.DorsaLin.Programming.CommonUtils;

namespace TALVEVEX.DorsaLin.Programming.CommonParse
{
    /// <summary>
    /// 处理格式
    /// </summary>
    public static class HandleFormat
    {
        /// <summary>
        /// 处理 双引号及“%”的问题
        /// </summary>
        /// <param name="Content"></param>
        /// <param name="DicDoubleMark"></param>
        /// <param name="DicSingleMark"></param>
        /// <param name="Seq"></param>
        /// <returns></returns>
        public static string HandleStringFormat(string Content, ref Dictionary<string, string> DicDoubleMark,
            ref Dictionary<string, string> DicSingleMark, int Seq)
        {
            string _StrContent = Content.Trim();
            #region "
            //加标记判断双引号""
            bool _bIsRouteDoubleMark = true;
            // _nPoints is where the search for the next opening quote starts; _nPoints_Secondary
            // holds the index of the matching closing quote.
            int _nPoints = 0;
            int _nPoints_Secondary = 0;
            string _DoubleMark = ProgrammingScoreUtils.StrDoubleMark;
            // SeqNumber counts from 1 within this call and is not reset before the single-quote
            // pass, so keys from both passes form one series. For example, two strings get _1 and
            // _2, and the first char literal gets _3.
            int SeqNumber = 1;
            while (_bIsRouteDoubleMark)
            {
                if (_StrContent.IndexOf("\"", _nPoints) > -1)
                {
                    _nPoints = _StrContent.IndexOf("\"", _nPoints);
                    _nPoints_Secondary = _StrContent.IndexOf("\"", _nPoints + 1);
                    if (_nPoints_Secondary > 0)
                    {
                        // The stored value keeps both quote marks, so recovery puts back the
                        // literal exactly as it was written.
                        string _StrValue = _StrContent.Substring(_nPoints, _nPoints_Secondary - _nPoints + 1);
                        // A key is the marker, then Seq, "_" and SeqNumber, then the marker; the
                        // "_" keeps Seq 1 number 12 apart from Seq 11 number 2.
                        string _StrKey = _DoubleMark + Seq.ToString() + "_" + SeqNumber.ToString() + _DoubleMark;
                        // Dictionary.Add throws if the key is already present, so a dictionary
                        // passed in again with the same Seq must not still hold keys from an
                        // earlier call.
                        DicDoubleMark.Add(_StrKey, _StrValue);
                        SeqNumber++;
                        // Scanning resumes after the closing quote, so a closing quote is never
                        // taken as the opening of the next literal.
                        _nPoints = _nPoints_Secondary + 1;
                        _bIsRouteDoubleMark = true;
                    }
                    else
                    {
                        // An unclosed quote takes everything from it to the end of the text as one
                        // literal. This ends the scan and shields that tail from the space rules
                        // below.
                        string _StrValue = _StrContent.Substring(_nPoints);
                        string _StrKey = _DoubleMark + Seq.ToString() + "_" + SeqNumber.ToString() + _DoubleMark;
                        DicDoubleMark.Add(_StrKey, _StrValue);
                        break;
                    }
                }
                else
                {
                    _bIsRouteDoubleMark = false;
                }
            }
            // Every entry is applied, including any the caller had already put in the dictionary.
            foreach (KeyValuePair<string, string> _DKV_Temp in DicDoubleMark)
            {
                // Replace swaps every copy of the literal, so equal literals elsewhere share the
                // first key.
                _StrContent = _StrContent.Replace(_DKV_Temp.Value, _DKV_Temp.Key);
            }

            _bIsRouteDoubleMark = true;
            _nPoints = 0;
            _nPoints_Secondary = 0;
            // The same loop variables are reused for char literals, now with the single-quote
            // marker. The search runs on text whose string literals are already keys, so an
            // apostrophe inside a string is not taken as a char literal.
            _DoubleMark = ProgrammingScoreUtils.StrSingleMark;
            while (_bIsRouteDoubleMark)
            {
                if (_StrContent.IndexOf("'", _nPoints) > -1)
                {
                    _nPoints = _StrContent.IndexOf("'", _nPoints);
                    _nPoints_Secondary = _StrContent.IndexOf("'", _nPoints + 1);
                    // IndexOf from _nPoints + 1 gives -1 or a larger index, so this tests whether
                    // a closing quote exists. Unlike double quotes, an unclosed single quote stays
                    // in the text and ends the scan.
                    if (_nPoints_Secondary > _nPoints)
                    {
                        string _StrValue = _StrContent.Substring(_nPoints, _nPoints_Secondary - _nPoints + 1);
                        string _StrKey = _DoubleMark + Seq.ToString() + "_" + SeqNumber.ToString() + _DoubleMark;
                        DicSingleMark.Add(_StrKey, _StrValue);
                        SeqNumber++;
                        _nPoints = _nPoints_Secondary + 1;
                        _bIsRouteDoubleMark = true;
                    }
                    else
                    {
                        _bIsRouteDoubleMark = false;
                    }
                }
                else
                {
                    _bIsRouteDoubleMark = false;
                }
            }
            foreach (KeyValuePair<string, string> _DKV_Temp in DicSingleMark)
            {
                _StrContent = _StrContent.Replace(_DKV_Temp.Value, _DKV_Temp.Key);
            }


            bool _bIsRoute = true;
            string _StrBefore = string.Empty, _StrAfter = string.Empty;
            // Runs of spaces are squeezed before the operator patterns are applied, so each
            // pattern only ever meets one space. For example, "a   =  b" becomes "a = b" here, and
            // "a=b" after the loop below.
            while (_bIsRoute)
            {
                if (_StrContent.IndexOf("  ") > -1)
                {
                    int _nDoubleSpaceIndex = _StrContent.IndexOf("  ");
                    _StrBefore = _StrContent.Substring(0, _nDoubleSpaceIndex);
                    // Trim(' ') removes spaces only, so tabs and line breaks that follow the run
                    // are kept.
                    _StrAfter = _StrContent.Substring(_nDoubleSpaceIndex + 1).Trim(' ');
                    _StrContent = _StrBefore + " " + _StrAfter;
                }
                else
                {
                    _bIsRoute = false;
                }
            }

            // Each pattern value is replaced with its trimmed form, dropping the one space before
            // or after an operator, bracket or separator.
            foreach (KeyValuePair<string, string> _DKV_Temp in GetWriteCollection())
            {
                string oldValue = _DKV_Temp.Value;
                string newValue = _DKV_Temp.Value.Trim();
                _StrContent = _StrContent.Replace(oldValue, newValue);
            }


            #endregion
            return _StrContent;
        }

        /// <summary>
        /// 恢复标记
        /// </summary>
        /// <param name="HandleContent"></param>
        /// <returns></returns>
        public static string RecoveryJavaAndCAndCPlusStringFormat(string HandleContent, Dictionary<string, string> DicDoubleMark,
                Dictionary<string, string> DicSingleMark)
        {
            string _StrReturn = HandleContent;

            // Single marks are restored first because a char literal's stored text can contain a
            // string key, which the double-mark pass then expands in turn; this reverses the order
            // of substitution.
            foreach (KeyValuePair<string, string> _DKV_Temp in DicSingleMark)
            {
                _StrReturn = _StrReturn.Replace(_DKV_Temp.Key, _DKV_Temp.Value);
            }
            // Assigning the parameter does not touch the dictionary the caller passed, which keeps
            // its entries.
            DicSingleMark = new Dictionary<string, string>();

            foreach (KeyValuePair<string, string> _DKV_Temp in DicDoubleMark)
            {
                _StrReturn = _StrReturn.Replace(_DKV_Temp.Key, _DKV_Temp.Value);
            }
            DicDoubleMark = new Dictionary<string, string>();
            return _StrReturn.Trim();
        }

        /// <summary>
        /// 处理Vb 双引号及“%”的问题
        /// </summary>
        /// <param name="Content"></param>
        /// <param name="DicDoubleMark"></param>
        /// <param name="IndexWhile"></param>
        /// <returns></returns>
        public static string HandleVBStringFormat(string Content, ref Dictionary<string, string> DicDoubleMark, int IndexWhile)
        {
            // Only double-quoted strings are set aside here; apostrophes stay in the text and go
            // through the space rules like any other character.
            string _StrContent = Content.Trim();
            #region "
            bool _bIsRouteDoubleMark = true;
            int _nPoints = 0;
            int _nPoints_Secondary = 0;
            string _DoubleMark = ProgrammingScoreUtils.StrDoubleMark;
            int SeqNumber = 1;
            while (_bIsRouteDoubleMark)
            {
                if (_StrContent.IndexOf("\"", _nPoints) > -1)
                {
                    _nPoints = _StrContent.IndexOf("\"", _nPoints);
                    _nPoints_Secondary = _StrContent.IndexOf("\"", _nPoints + 1);
                    // An unclosed quote stores the rest of the text as the last literal and ends
                    // the scan, as in HandleStringFormat.
                    if (_nPoints_Secondary < 0)
                    {
                        DicDoubleMark.Add(_DoubleMark + IndexWhile.ToString() + "_" + SeqNumber.ToString() + _DoubleMark, _StrContent.Substring(_nPoints));
                        break;
                    }
                    string _StrValue = _StrContent.Substring(_nPoints, _nPoints_Secondary - _nPoints + 1);
                    string _StrKey = _DoubleMark + IndexWhile.ToString() + "_" + SeqNumber.ToString() + _DoubleMark;
                    DicDoubleMark.Add(_StrKey, _StrValue);
                    SeqNumber++;
                    _nPoints = _nPoints_Secondary + 1;
                    _bIsRouteDoubleMark = true;
                }
                else
                {
                    _bIsRouteDoubleMark = false;
                }
            }

            foreach (KeyValuePair<string, string> _DKV_Temp in DicDoubleMark)
            {
                _StrContent = _StrContent.Replace(_DKV_Temp.Value, _DKV_Temp.Key);
            }

            bool _bIsRoute = true;
            string _StrBefore = string.Empty, _StrAfter = string.Empty;
            while (_bIsRoute)
            {
                if (_StrContent.IndexOf("  ") > -1)
                {
                    int _nDoubleSpaceIndex = _StrContent.IndexOf("  ");
                    _StrBefore = _StrContent.Substring(0, _nDoubleSpaceIndex);
                    // Trim() strips every kind of leading whitespace, so a tab or line break that
                    // follows a run of spaces is removed too, unlike the C-style handler.
                    _StrAfter = _StrContent.Substring(_nDoubleSpaceIndex + 1).Trim();
                    _StrContent = _StrBefore + " " + _StrAfter;
                }
                else
                {
                    _bIsRoute = false;
                }
            }

            foreach (KeyValuePair<string, string> _DKV_Temp in GetWriteCollection())
            {
                string oldValue = _DKV_Temp.Value;
                string newValue = _DKV_Temp.Value.Trim();
                _StrContent = _StrContent.Replace(oldValue, newValue);
            }


            #endregion
            return _StrContent;
        }

        /// <summary>
        /// 恢复标记
        /// </summary>
        /// <param name="HandleContent"></param>
        /// <returns></returns>
        public static string RecoveryVbStringFormat(string HandleContent, Dictionary<string, string> DicDoubleMark)
        {
            string _StrReturn = HandleContent;
            foreach (KeyValuePair<string, string> _DKV_Temp in DicDoubleMark)
            {
                _StrReturn = _StrReturn.Replace(_DKV_Temp.Key, _DKV_Temp.Value);
            }
            DicDoubleMark = new Dictionary<string, string>();
            return _StrReturn.Trim();
        }

        /// <summary>
        /// A new dictionary of 43 patterns is built on every call, and only the values are used.
        /// Each value carries one space on the side where it is to be removed.
        /// </summary>
        private static Dictionary<string, string> GetWriteCollection()
        {
            Dictionary<string, string> _DKV_Collection = new Dictionary<string, string>();
            _DKV_Collection.Add("No1", " (");
            _DKV_Collection.Add("No2", " =");
            _DKV_Collection.Add("No3", "= ");
            _DKV_Collection.Add("No4", "] ");
            _DKV_Collection.Add("No5", " !=");
            _DKV_Collection.Add("No6", "!= ");
            _DKV_Collection.Add("No7", " <");
            _DKV_Collection.Add("No8", "< ");
            _DKV_Collection.Add("No9", " <=");
            _DKV_Collection.Add("No10", "<= ");
            _DKV_Collection.Add("No11", " >");
            _DKV_Collection.Add("No12", "> ");
            _DKV_Collection.Add("No13", " >=");
            _DKV_Collection.Add("No14", ">= ");
            _DKV_Collection.Add("No15", " <>");
            _DKV_Collection.Add("No16", "<> ");
            _DKV_Collection.Add("No17", "+ ");
            _DKV_Collection.Add("No18", " +");
            _DKV_Collection.Add("No19", "- ");
            _DKV_Collection.Add("No20", " -");
            _DKV_Collection.Add("No21", "* ");
            _DKV_Collection.Add("No22", " *");
            _DKV_Collection.Add("No23", "/ ");
            _DKV_Collection.Add("No24", " /");
            _DKV_Collection.Add("No25", ", ");
            _DKV_Collection.Add("No26", " ,");
            _DKV_Collection.Add("No27", "; ");
            _DKV_Collection.Add("No28", " ;");
            _DKV_Collection.Add("No29", "{ ");
            _DKV_Collection.Add("No30", " {");
            _DKV_Collection.Add("No31", "} ");
            _DKV_Collection.Add("No32", " }");
            _DKV_Collection.Add("No33", "( ");
            _DKV_Collection.Add("No34", " )");
            _DKV_Collection.Add("No35", ") ");
            _DKV_Collection.Add("No36", " .");
            _DKV_Collection.Add("No37", ". ");
            _DKV_Collection.Add("No38", " ]");
            _DKV_Collection.Add("No39", "[ ");
            _DKV_Collection.Add("No40", ": ");
            _DKV_Collection.Add("No41", " :");
            _DKV_Collection.Add("No42", "? ");
            _DKV_Collection.Add("No43", " ?");
            return _DKV_Collection;
        }
    }
}

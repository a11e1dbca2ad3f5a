/*
 * Holds one parsed keyword statement (a keyword name, an instance name and a list of named
 * parameters) and writes it back as text. The parser fills Name, InstName and Params. Callers then
 * look up, add or remove parameters by name and call GetSourceCode to rebuild the line. Each
 * parameter lookup lower-cases the stored name but not the argument, so every lookup needs a name
 * that is already lower case.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Britetec.VidosLite.ConfigManager.BoolEngineScript
{
    public class BesKeyword : BesObject
    {
        public bool Empty
        {
            get
            {
                return (Params.Count == 0);
            }
        }
        public string InstName { get; set; } = string.Empty;
        public ArrayList Params { get; set; } = new ArrayList();

        /// <summary>
        /// Instances are numbered by a name suffix, matched as the whole trailing number, so
        /// index 1 does not match "con11" or "con21".
        /// </summary>
        public bool HasIndex(int index)
        {
            // An InstName made only of the digits themselves also matches, and the length check
            // keeps the index from going before the start of the string.
            string idx = index.ToString();
            return InstName.EndsWith(idx) &&
                (InstName.Length == idx.Length || !char.IsDigit(InstName[InstName.Length - idx.Length - 1]));
        }

        public string GetSourceCode()
        {
            var str = "";
            if (this.IsComment == true)
            {
                str = "//";
            }
            // For Name "Connection", InstName "con1" and one parameter Src(1,2), this yields
            // "Connection con1:={Src(1,2)};". Parameters are joined with no separator between
            // them.
            str = str + Name + " " + InstName + ":=" + "{";

            foreach (BesParam p in Params)
            {
                str = str + p.GetSourceCode();
            }
            str = str + "};" + GetCommentSrcCode() + "\r\n";
            return str;
        }

        /// <summary>
        /// Returns the first parameter whose lower-cased name equals name, or null. The name
        /// argument is compared as given, so "Src" never matches.
        /// </summary>
        public BesParam GetParam(string name)
        {
            IEnumerator e = Params.GetEnumerator();

            while (e.MoveNext() == true)
            {
                BesParam param = (BesParam)e.Current;
                if (param != null)
                {
                    if (param.Name.ToLower() == name)
                    {
                        return param;
                    }
                }
            }
            return null;
        }

        public void CreateParam(string name, string val)
        {
            BesParam param = null;

            IEnumerator e = Params.GetEnumerator();
            while (e.MoveNext() == true)
                {
                    param = (BesParam)e.Current;
                    if (param != null)
                    {
                        if (param.Name.ToLower() == name)
                        {
                            break;
                        }
                    }
                }

                // After the loop, param holds the last element visited, so this tests whether the
                // loop stopped on a match. On an empty list param is null. If the parameter
                // already exists, it keeps its old value and val is dropped.
                if((param==null)||(param.Name.ToLower()!=name))
                {
                    Params.Add(new BesParam(name, val));
                }
        }

        public void RemoveParam(string name)
        {
            IEnumerator e = Params.GetEnumerator();
            while (e.MoveNext() == true)
            {
                BesParam param = (BesParam)e.Current;
                if (param != null)
                {
                    if (param.Name.ToLower() == name)
                    {
                        // Returning straight after Remove means the enumerator is never advanced
                        // over the changed list. Only the first match is removed.
                        Params.Remove(param);
                        return;
                    }
                }
            }
        }
    }
}

/*
 * Answers the callbacks of FastExpression while ResolveScript replays the schedule section.
 * Commands resolve to their payload numbers, IsActivated tests a timer against the current Day and
 * QuarterToCheck, and EvalIfElse picks a branch. ResolveScript must set Day and QuarterToCheck
 * before each evaluation.
 */
using System;
using System.Linq;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.BoolEngineScript;
using System.Globalization;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public partial class SceneModeSchedule
    {
        private class FastExpressionProvider : IFastExpressionProvider, IReflectionAware
        {
            private static string elseString = " else ";
            public int Day;
            public int QuarterToCheck;
            BesKeyword[] m_timers;
            BesKeyword[] m_bicomCMDs;
            private static string SupportedMethod = "IsActivated";

            public FastExpressionProvider(BesKeyword[] timers, BesKeyword[] bicomCMD)
            {
                m_timers = timers;
                m_bicomCMDs = bicomCMD;
            }

            public string EvaluateConstant(string name)
            {

                // Resolves a command instance name to its payload. "\"0x0005\"" loses its quotes
                // and is parsed as hex, giving "5". A value without 0x is returned unchanged. An
                // unknown name, missing payload or bad hex gives null.
                var selected = m_bicomCMDs.Where(cmd => cmd.InstName == name);
                if (selected.Count() == 0)
                    return null;

                BesParam payload = selected.First().Params.Cast<BesParam>().Where(param => param.Name == Payload).DefaultIfEmpty(null).First();
                if (payload == null)
                    return null;
                string value = payload.Values[0] as string;
                if (String.IsNullOrEmpty(value))
                    return null;

                // Removes the first and last character, on the assumption that a leading quote has
                // a matching trailing one.
                if (value.StartsWith("\""))
                    value = value.Substring(1, value.Length - 2);
                if (value.StartsWith("0x"))
                {
                    int retValue;
                    if (Int32.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out retValue))
                        return retValue.ToString();
                    return null;
                }

                return value;
            }

            public string EvaluateFunction(string name, string body)
            {
                if (SupportedMethod == name)
                    return IsActivated(body);

                FastExpression exp;

                // An if condition is reduced to "0" or "1"; any result other than "0" counts as
                // true. Functions not handled here evaluate to "0".
                if (name == SceneModeSchedule.ifString)
                {
                    exp = new FastExpression(this);
                    if (exp.EvaluateSecure(body) == "0")
                        return "0";
                    return "1";
                }

                return "0";
            }

            /// <summary>
            /// A timer matches only when the current day lies within its day bounds and the whole
            /// quarter lies within TimeBegin to TimeEnd. For 06:00–18:00, quarters 24 to 71 match
            /// and quarter 72 does not. A timer whose begin is later than its end matches no
            /// quarter.
            /// </summary>
            private string IsActivated(string name)
            {
                var selected = m_timers.Where(kw => kw.InstName == name);
                var timer = selected.DefaultIfEmpty(null).First();
                if (timer == null)
                    return "0";

                BesParam dBegin = timer.Params.Cast<BesParam>().Where(p => p.Name == DBegin).FirstOrDefault();
                BesParam dEnd = timer.Params.Cast<BesParam>().Where(p => p.Name == DEnd).FirstOrDefault();
                int fDay; int toDay = 0;
                GetDays(out fDay, out toDay,
                    dBegin != null ? dBegin.Values[0] as string : null ,
                    dEnd != null ? dEnd.Values[0] as string : null
                    );
                if (Day < fDay || Day > toDay)
                    return "0";
                string begin = timer.Params.Cast<BesParam>().Where(p => p.Name == TBegin).First().Values[0] as string;
                string end = timer.Params.Cast<BesParam>().Where(p => p.Name == TEnd).First().Values[0] as string;
                // Times are read as hours:minutes, each part parsed as a decimal integer.
                int[] beginInParts = begin.Split(':').Select(val => Int32.Parse(val)).ToArray();
                int[] endInParts = end.Split(':').Select(val => Int32.Parse(val)).ToArray();
                
                if (endInParts[0] == 0 && endInParts[1] == 0)
                    endInParts[0] = 24;  // an end of 0:0 means the end of the day, 24:00
                
                TimeSpan tsBegin = TimeSpan.FromMinutes(beginInParts[0] * 60 + beginInParts[1]);
                TimeSpan tsEnd = TimeSpan.FromMinutes(endInParts[0] * 60 + endInParts[1]);

                TimeSpan quarter = TimeSpan.FromMinutes(QuarterToCheck * 15);
                TimeSpan nextQuarter = TimeSpan.FromMinutes((QuarterToCheck + 1) * 15);
                if (quarter >= tsBegin && nextQuarter <= tsEnd)
                    return "1";
                else
                    return "0";
            }


            /// <summary>
            /// Splits the statement at the first " else ". A true result evaluates the then part. A
            /// false one evaluates the else part, or returns null when there is none, so
            /// ResolveScript leaves that quarter unchanged.
            /// </summary>
            public string EvalIfElse(string ifResult, string statmnet)
            {
                string[] parts = new string[] { "", null };
                int idx = statmnet.IndexOf(elseString);
                if (idx == -1)
                    parts[0] = statmnet;
                else
                {
                    parts[0] = statmnet.Substring(0, idx);
                    parts[1] = statmnet.Substring(idx + elseString.Length);
                }

                FastExpression exprs = new FastExpression(this);

                bool result = ifResult != "0";
                if(result)
                    return exprs.EvaluateSecure(parts[0]);
                else if (parts[1] != null)
                    return exprs.EvaluateSecure(parts[1]);
                return null;
            }
        }
    }
}

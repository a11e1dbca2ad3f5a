/*
 * Builds and reads back the "alarmrules" section of a boolean engine script, in which each of
 * seven rules links one input condition to up to two outputs. SetValueToRegisteredControls fills
 * the layout controls in three steps: it builds pipe-separated "key=text" value maps, then locates
 * each rule's existing statements by trailing markers such as "//r3_o1", then parses the input,
 * times, outputs and numbers from them. OnValueChanged and CheckDisableControls keep the dependent
 * controls' visibility, value maps and enabled state in step as the user edits. Save turns the
 * control values back into script text through SaveSectionAlarmRules and a SrcContainer, replaces
 * the device's old section in its parse tree and parses the new text in. ValidateGuiValues runs
 * the same generation only to collect an error message. The markers and keywords that generation
 * writes are the same strings SetControlValue searches for, so the writing side and the reading
 * side must be changed together.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Britetec;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;

using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.BiComTools;
using PlatformTypeEn = Britetec.VidosLite.ConfigManager.Resources.Devices.DTPlatform;

using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.BoolEngineScript
{
   /// <summary>
   /// Class derived from BesSection. Represents an alarmrule section within boolean engine script for RCP+ devices. 
   /// </summary>
   public class BesSectionAlarmRules : BesSection
   {
      /// <summary>
      /// Static cache shared by every instance and filled on the first read of AlarmOutputMap. The
      /// texts are translated only once, when the cache is filled.
      /// </summary>
      private static Dictionary<string, string> m_alarmrulesOutputNumberValueMapCollection = new Dictionary<string, string>();

      /// <summary>
      /// These keys are written into the input and output value maps and compared with control
      /// values when code is generated. VMI_Time is a prefix of VMI_TimeRange, so every StartsWith
      /// test must check TimeRange first.
      /// </summary>
      private const string VMI_NightMode = "NightMode";
      private const string VMI_Motion = "Motion";
      private const string VMI_Connect = "Connect";
      private const string VMI_Time = "Time";
      private const string VMI_TimeRange = "TimeRange";
      private const string VMI_AlarmOutput = "AlarmOutput";
      private const string VMI_AUXon = "AUXon";
      private const string VMI_AUXoff = "AUXoff";
      private const string VMI_Scene = "Scene";
      private const string VMI_Monochrome = "Monochrome";
      private const string VMI_ManipulationAlarm = "ManipulationAlarm";

      /// <summary>
      /// Translates in the "DynBoolEngineScript" context. Several format strings passed here also
      /// carry value map keys, such as "{0}=AUX on", so a translation must keep the "{n}=" parts
      /// and must not add '=' or '|'.
      /// </summary>
      private static string tr(string text)
      {
         return Translator.Translate("DynBoolEngineScript", text);
      }

      /// <summary>
      /// m_name is the same section name that dbes.GetSection is called with throughout this class.
      /// </summary>
      public BesSectionAlarmRules(int version) : base(version)
      {
         m_name = "alarmrules";
      }

      /// <summary>
      /// Maps the AUX numbers used in auxon/auxoff definitions to display texts.
      /// DynUtil.ComposeValueMap picks entries from it by a list of keys.
      /// </summary>
      private static Dictionary<string, string> AlarmOutputMap
      {
         get
         {
            // Create alarm output map content of ValueMap
            // Notes:
            // Do not add '=' (equal) in texts or names due to problems in parsing this string to a collection
            // Do not add '|' (pipe) in texts or names since it is used as separator between list items

            if (m_alarmrulesOutputNumberValueMapCollection.Count == 0)
            {
               // The Count == 0 guard means these Adds run once; running them a second time would
               // throw on the duplicate keys.
               m_alarmrulesOutputNumberValueMapCollection.Add("1", tr("Scan 360°"));
               m_alarmrulesOutputNumberValueMapCollection.Add("2", tr("Auto pan (within limits)"));
               m_alarmrulesOutputNumberValueMapCollection.Add("7", tr("Custom tour"));
               m_alarmrulesOutputNumberValueMapCollection.Add("8", tr("Pre-position tour"));
               m_alarmrulesOutputNumberValueMapCollection.Add("18", tr("Auto pivot"));
               m_alarmrulesOutputNumberValueMapCollection.Add("20", tr("BLC"));
               m_alarmrulesOutputNumberValueMapCollection.Add("24", tr("Stabilization"));
               m_alarmrulesOutputNumberValueMapCollection.Add("26", tr("High dynamic range"));
               m_alarmrulesOutputNumberValueMapCollection.Add("43", tr("AGC"));
               m_alarmrulesOutputNumberValueMapCollection.Add("50", tr("PTZ Tour A"));
               m_alarmrulesOutputNumberValueMapCollection.Add("52", tr("PTZ Tour B"));
               m_alarmrulesOutputNumberValueMapCollection.Add("54", tr("IR light"));
               m_alarmrulesOutputNumberValueMapCollection.Add("57", tr("Night mode"));
               m_alarmrulesOutputNumberValueMapCollection.Add("60", tr("On-screen display"));
               m_alarmrulesOutputNumberValueMapCollection.Add("67", tr("IR focus correction"));
               m_alarmrulesOutputNumberValueMapCollection.Add("68", tr("White light"));
               m_alarmrulesOutputNumberValueMapCollection.Add("78", tr("Intelligent tracking"));
               m_alarmrulesOutputNumberValueMapCollection.Add("80", tr("Digital zoom"));
               m_alarmrulesOutputNumberValueMapCollection.Add("86", tr("Sector blanking"));
               m_alarmrulesOutputNumberValueMapCollection.Add("87", tr("Privacy masking"));
               m_alarmrulesOutputNumberValueMapCollection.Add("102", tr("Wiper continuous"));
               m_alarmrulesOutputNumberValueMapCollection.Add("103", tr("Wiper intermittent"));
               m_alarmrulesOutputNumberValueMapCollection.Add("104", tr("Wiper one shot"));
               m_alarmrulesOutputNumberValueMapCollection.Add("105", tr("Wash/wipe"));
            }
            return m_alarmrulesOutputNumberValueMapCollection;
         }
      }

      /// <summary>
      /// Sets the values to the registered controls on the dynamic layout
      /// </summary>
      /// <param name="dbes"></param>
      public static void SetValueToRegisteredControls(
         DynBoolEngineScript dbes
      )
      {
         // sets the value map for the input control dynamically
         CreateValueMapInput(dbes);
         // iterate over all devices
         foreach (Device device in dbes.Devices)
         {
            // The section is null when the device has no "alarmrules" section or when that section
            // is not of this type; the rule then falls back to the defaults below.
            BesSectionAlarmRules section = dbes.GetSection(device, "alarmrules") as BesSectionAlarmRules;

            // iterate over all rules
            for (int alarmRuleNr = 1; alarmRuleNr <= 7; alarmRuleNr++)
            {
               // The rule number is the index in every control key, for example
               // "alarmrules.Enabled[3]" for rule 3.
               string alarmRuleNrStr = alarmRuleNr.ToString();
               IDynControl ckbEnabled = dbes.GetSlave("alarmrules.Enabled[" + alarmRuleNrStr + "]");
               IDynControl cboInput = dbes.GetSlave("alarmrules.Input[" + alarmRuleNr.ToString() + "]");

               // Values come from the script only when a section exists and the input control is
               // not showing a multiple value; otherwise the rule gets defaults.
               if (section != null && !cboInput.MultipleValue)
               {
                  // Enabled, Input and the time controls are not tied to one output, so outputNr 0
                  // is passed for them.
                  SetControlValue(dbes, device, section, ckbEnabled, alarmRuleNr, 0);
                  SetControlValue(dbes, device, section, cboInput, alarmRuleNr, 0);

                  IDynControl cboTimeBegin = dbes.GetSlave("alarmrules.TimeBegin[" + alarmRuleNrStr + "]");
                  IDynControl cboTimeEnd = dbes.GetSlave("alarmrules.TimeEnd[" + alarmRuleNrStr + "]");

                  SetControlValue(dbes, device, section, cboTimeBegin, alarmRuleNr, 0);
                  SetControlValue(dbes, device, section, cboTimeEnd, alarmRuleNr, 0);

                  // The time controls are made visible here without regard to the selected input;
                  // CheckDisableControlsInput is what narrows this to begin only or begin and end.
                  cboTimeBegin.Visible = true;
                  cboTimeEnd.Visible = true;
               }
               else
               {
                  // default values
                  ckbEnabled.ValueString = "0";
                  // Each rule defaults to the input with its own number, so rule 4 gets "Input4".
                  cboInput.ValueString = "Input" + alarmRuleNr.ToString();
                  dbes.GetSlave("alarmrules.TimeBegin[" + alarmRuleNrStr + "]").Visible = false;
                  dbes.GetSlave("alarmrules.TimeEnd[" + alarmRuleNrStr + "]").Visible = false;
                  // "0" is the "None" key that CreateValueMapOutput always puts first.
                  dbes.GetSlave("alarmrules.Output[" + alarmRuleNr.ToString() + "][1]").ValueString = "0";
                  dbes.GetSlave("alarmrules.Output[" + alarmRuleNr.ToString() + "][2]").ValueString = "0";
                  dbes.GetSlave("alarmrules.OutputNumber[" + alarmRuleNrStr + "][1]").Visible = false;
                  dbes.GetSlave("alarmrules.OutputNumber[" + alarmRuleNrStr + "][2]").Visible = false;
               }

               // sets the value map for the output control dynamically
               CreateValueMapOutput(dbes, cboInput.ValueString, alarmRuleNr);

               // These are fetched again after CreateValueMapOutput so that the visibility below
               // reflects the output values now held by the controls.
               IDynControl cboOutput1 = dbes.GetSlave("alarmrules.Output[" + alarmRuleNrStr + "][1]");
               IDynControl cboOutput2 = dbes.GetSlave("alarmrules.Output[" + alarmRuleNrStr + "][2]");
               IDynControl nudOutputNumber1 = dbes.GetSlave("alarmrules.OutputNumber[" + alarmRuleNrStr + "][1]");
               IDynControl nudOutputNumber2 = dbes.GetSlave("alarmrules.OutputNumber[" + alarmRuleNrStr + "][2]");

               // in case output "0" (none) is selected the inputnumber control must be invisible
               nudOutputNumber1.Visible = cboOutput1.ValueString != "0";
               // For example, an output left at "0" hides its number control, and an output set to
               // "AUXon" shows it.
               nudOutputNumber2.Visible = cboOutput2.ValueString != "0";

               // Outputs 1 and 2 are read with outputNr 1 and 2, which selects the "_o1" and "_o2"
               // markers in SetControlValue.
               if (section != null)
               {
                  SetControlValue(dbes, device, section, cboOutput1, alarmRuleNr, 1);
                  SetControlValue(dbes, device, section, cboOutput2, alarmRuleNr, 2);

                  // sets the value map for the output number dynamically
                  // don't know why but this must be in the loop
                  CreateValueMapOutputNumber(dbes, (IDevice)(dbes.Devices[0]), cboOutput1.ValueString, cboOutput1.MultipleValue, alarmRuleNr, nudOutputNumber1);
                  // The capabilities of the first device in dbes.Devices decide the number map for
                  // every device in the loop.
                  CreateValueMapOutputNumber(dbes, (IDevice)(dbes.Devices[0]), cboOutput2.ValueString, cboOutput2.MultipleValue, alarmRuleNr, nudOutputNumber2);

                  // The output numbers are read only after their value maps exist, so the values
                  // read can be matched against the entries just built.
                  SetControlValue(dbes, device, section, nudOutputNumber1, alarmRuleNr, 1);
                  SetControlValue(dbes, device, section, nudOutputNumber2, alarmRuleNr, 2);
               }
            }
         }
      }

      /// <summary>
      /// Saves the section
      /// </summary>
      /// <param name="dbes"></param>
      /// <param name="device"></param>
      public void Save(
         DynBoolEngineScript dbes,
         IDevice device
      )
      {
         // Devices that have no BesManager entry are skipped without any change.
         if (!dbes.BesManager.ContainsKey(device))
         {
            return;
         }

         // The old section is looked up before new code is generated, so it can be removed from
         // the parse tree afterwards.
         BesSection boolEngineSection = dbes.GetSection(device, "alarmrules");

         SrcContainer srcContainer = new SrcContainer();
         string errorMsg = "";
         // The rule count of seven is fixed and must match the loops in
         // SetValueToRegisteredControls, CreateValueMapInput and ValidateGuiValues.
         for (int alarmRuleNr = 1; alarmRuleNr <= 7; alarmRuleNr++)
         {
            // The result is not checked here. Errors are reported through ValidateGuiValues, which
            // runs the same generation.
            SaveSectionAlarmRules(dbes, device, alarmRuleNr, srcContainer, ref errorMsg);
         }

         // Wraps the generated definitions and if clauses in start and end tag comment lines so
         // that the section can be recognised when it is parsed.
         string taggedSrc = "//{{alarmrules_start\r\n" + srcContainer.GetCode() + "//}}alarmrules_end\r\n";

         BesManager besManager = dbes.BesManager[device];
         // Guards against a manager entry that holds null.
         if (besManager == null)
         {
            return;
         }

         // Remove section from parse tree (needed to avoid doubled sections)
         if (boolEngineSection != null)
         {
            dbes.BesManager[device].Sections.Remove(boolEngineSection);
         }

         // update section if subscriptions were modified
         int taggedSrcArrayStartIdx = 4;
         // The tagged text and the start index are both passed by reference to ParseSection, which
         // builds the new section from them.
         besManager.ParseSection(ref taggedSrc, ref taggedSrcArrayStartIdx);
      }

      /// <summary>
      /// Saves an alarm rule
      /// </summary>
      /// <param name="dbes"></param>
      /// <param name="device"></param>
      /// <param name="rule"></param>
      /// <param name="srcContainer"></param>
      /// <param name="errorMsg"></param>
      /// <returns></returns>
      private bool SaveSectionAlarmRules(
         DynBoolEngineScript dbes, IDevice device, int rule,
         SrcContainer srcContainer, ref string errorMsg)
      {
         // Returns false as soon as any control cannot be read, before any code for the rule is
         // added. Returns true when the rule is written or when it has no outputs.
         bool enabled = false;
         bool isChanged = false;
         if (!dbes.GetControlValueBool("alarmrules.Enabled[" + rule.ToString() + "]",
            ref enabled, ref isChanged))
         {
            return false;
         }

         bool isChangedIn = false;
         // These defaults are only overwritten when the control reads succeed.
         string input = "0";
         if (!dbes.GetControlValueString("alarmrules.Input[" + rule.ToString() + "]",
            ref input, ref isChangedIn))
         {
            return false;
         }

         bool isChangedStart = false;
         string timeBegin = "";
         if (!dbes.GetControlValueString("alarmrules.TimeBegin[" + rule.ToString() + "]",
            ref timeBegin, ref isChangedStart))
         {
            return false;
         }

         bool isChangedEnd = false;
         string timeEnd = "";
         if (!dbes.GetControlValueString("alarmrules.TimeEnd[" + rule.ToString() + "]",
            ref timeEnd, ref isChangedEnd))
         {
            return false;
         }

         bool[] isChangedOut = new bool[2];
         isChangedOut[0] = false;
         isChangedOut[1] = false;

         // "0" is the value map key for "None", so an unread output counts as no output.
         string[] outputValues = new string[2];
         outputValues[0] = "0";
         outputValues[1] = "0";

         if (!dbes.GetControlValueString(
            "alarmrules.Output[" + rule.ToString() + "][1]",
            ref outputValues[0], ref isChangedOut[0]))
         {
            return false;
         }

         if (!dbes.GetControlValueString(
            "alarmrules.Output[" + rule.ToString() + "][2]",
            ref outputValues[1], ref isChangedOut[1]))
         {
            return false;
         }

         // not necessary to send server command if both outputs not activated
         if (outputValues[0] == "0" && outputValues[1] == "0")
         {
            // A rule whose two outputs are both "None" writes nothing. On reload SetControlValue
            // finds no statement for it, so Enabled becomes false and Input falls back to "Input1"
            // or the first map key.
            return true;
         }

         bool[] isChangedOutNum = new bool[2];
         isChangedOutNum[0] = false;
         isChangedOutNum[1] = false;

         // The results of the two reads below are ignored, so a failed read leaves -1. Only the
         // Scene branch rejects a negative number.
         int[] outputNumber = new int[2];
         outputNumber[0] = -1;
         outputNumber[1] = -1;

         dbes.GetControlValueInt(
            "alarmrules.OutputNumber[" + rule.ToString() + "][1]",
            ref outputNumber[0], ref isChangedOutNum[0]);
         dbes.GetControlValueInt(
            "alarmrules.OutputNumber[" + rule.ToString() + "][2]",
            ref outputNumber[1], ref isChangedOutNum[1]);

         string inputVar = "";
         string defTime = "";
         bool timer = false;
         bool timerRange = false;

         // Converts the input key into a condition. The numbers 5 and 17 passed to GetNumber are
         // the lengths of "Input" and "ManipulationAlarm", the prefixes that come before the
         // digits in keys such as "Input3".
         if (input.StartsWith("Input"))
         {
            inputVar = "Input(" + GetNumber(input, 5).ToString() + ")";
         }
         else if (input.StartsWith(VMI_NightMode))
         {
            inputVar = VMI_NightMode;
         }
         else if (input.StartsWith(VMI_Motion))
         {
            // Motion is always written with index 1, whatever number the key carries.
            inputVar = "Motion(1)";
         }
         else if (input.StartsWith(VMI_Connect))
         {
            inputVar = VMI_Connect;
         }
         else if (input.StartsWith(VMI_TimeRange))
         {
            // the timeRange with begin and end time
            timerRange = true;
            // This test must run before the VMI_Time test, because "TimeRange".StartsWith("Time")
            // is true. The timer is named "range" plus the rule number, for example "range2", and
            // SetControlValue recognises it by "IsActivated(range".
            inputVar = "IsActivated(range" + rule.ToString() + ")";
            // For rule 2 with begin b and end e this gives "Timer range2:={TimeBegin(b)
            // TimeEnd(e)};". It is written as a definition only by output types that use defTime.
            defTime = "Timer range" + rule.ToString() + ":={TimeBegin(" + timeBegin + ") TimeEnd(" + timeEnd + ")};";
         }
         else if (input.StartsWith(VMI_Time))
         {
            // the timer is going only with begin time
            timer = true;
            // The timer is named "time" plus the rule number. SetControlValue maps
            // "IsActivated(time" back to VMI_Time.
            inputVar = "IsActivated(time" + rule.ToString() + ")";
            defTime = "Timer time" + rule.ToString() + ":={TimeBegin(" + timeBegin + ") TimeEnd(" + timeEnd + ")};";
         }
         else if (input.StartsWith(VMI_ManipulationAlarm))
         {
            inputVar = "ManipulationAlarm(" + GetNumber(input, 17).ToString() + ")";
         }
         // The condition is wrapped for the if clauses, for example "if(Input(3))".
         inputVar = "if(" + inputVar + ")";

         // loops only two times, for the two outputs
         for (int i = 0; i < outputValues.Length; i++)
         {
            // For rule 3, output 2 this gives "//r3_o2". SetControlValue later finds the statement
            // by the comment "r3_o2".
            string ruleKeyIndentifier = "//r" + rule.ToString() + "_o" + (i + 1).ToString();
            // A disabled rule is still written, but its clauses are prefixed with "//".
            // SetControlValue reads IsComment on the statement to restore the Enabled checkbox.
            // The ControlCode and BicomCommand definitions are written without this prefix.
            string commentPrefix = enabled ? "" : "//";
            // alarm output
            if (outputValues[i] == VMI_AlarmOutput)
            {
               if (defTime.Length > 0)
               {
                  srcContainer.Definitions.Add(commentPrefix + defTime + " //r" + rule.ToString() + "\r\n");
               }
               // A Time input only ever switches the relay on. Every other input also switches it
               // off again in an else branch.
               if (timer)
               {
                  srcContainer.IfClauses.Add(
                     commentPrefix + inputVar + " then Relay(" + outputNumber[i].ToString() + "):=true; " + ruleKeyIndentifier + "\r\n");
               }
               else
               {
                  // Example for rule 2, output 1 with Input2 and relay 1: "if(Input(2)) then
                  // Relay(1):=true else Relay(1):=false; //r2_o1".
                  srcContainer.IfClauses.Add(
                     commentPrefix + inputVar + " then Relay(" + outputNumber[i].ToString() + "):=true " +
                        "else Relay(" + outputNumber[i].ToString() + "):=false; " + ruleKeyIndentifier + "\r\n");
               }
            }
            // aux on
            else if (outputValues[i] == VMI_AUXon)
            {
               // The definition is named after the number, so number 18 gives "auxon18", which is
               // the name the if clause calls.
               srcContainer.Definitions.Add(
                  "ControlCode auxon" + outputNumber[i].ToString() + ":={" +
                  "Operation(AuxOn) Number(" + outputNumber[i].ToString() + ")};\r\n");

               // With a time range the else branch calls "auxoffN", so that command has to be
               // defined as well.
               if (timerRange) // means that we have the aux combined with a timer
               {
                  srcContainer.Definitions.Add(
                     "ControlCode auxoff" + outputNumber[i].ToString() + ":={" +
                     "Operation(AuxOff) Number(" + outputNumber[i].ToString() + ")};\r\n");
               }

               if (defTime.Length > 0)
               {
                  srcContainer.Definitions.Add(commentPrefix + defTime + " //r" +
                     rule.ToString() + "\r\n");
               }

               if (timerRange) // means that we have the aux combined with a timer
               {
                  // Example with number 18: "if(IsActivated(range1)) then auxon18 else auxoff18;
                  // //r1_o1". SetControlValue reads 18 back from the text after "then auxon".
                  srcContainer.IfClauses.Add(
                     commentPrefix + inputVar + " then auxon" + outputNumber[i].ToString() + " " +
                     "else auxoff" + outputNumber[i].ToString() + "; " + ruleKeyIndentifier + "\r\n");
               }
               else
               {
                  srcContainer.IfClauses.Add(
                     commentPrefix + inputVar + " then auxon" + outputNumber[i].ToString() +
                     "; " + ruleKeyIndentifier + "\r\n");
               }
            }
            // aux off
            else if (outputValues[i] == VMI_AUXoff)
            {
               // This mirrors the AUX on branch: AUX off is the main command and AUX on is the
               // else command under a time range.
               srcContainer.Definitions.Add(
                  "ControlCode auxoff" + outputNumber[i].ToString() + ":={" +
                  "Operation(AuxOff) Number(" + outputNumber[i].ToString() + ")};\r\n");

               if (timerRange) // means that we have the aux combined with a timer
               {
                  srcContainer.Definitions.Add(
                     "ControlCode auxon" + outputNumber[i].ToString() + ":={" +
                     "Operation(AuxOn) Number(" + outputNumber[i].ToString() + ")};\r\n");
               }

               if (defTime.Length > 0)
               {
                  srcContainer.Definitions.Add(commentPrefix + defTime + " //r" +
                     rule.ToString() + "\r\n");
               }

               if (timerRange)   // means that we have the aux combined with a timer
               {
                  // This clause starts with "then auxoff", so SetControlValue classifies it as AUX
                  // off even though it also contains "auxon".
                  srcContainer.IfClauses.Add(
                     commentPrefix + inputVar + " then auxoff" + outputNumber[i].ToString() + " " +
                     "else auxon" + outputNumber[i].ToString() + "; " + ruleKeyIndentifier + "\r\n");
               }
               else
               {
                  srcContainer.IfClauses.Add(
                     commentPrefix + inputVar + " then auxoff" + outputNumber[i].ToString() +
                     "; " + ruleKeyIndentifier + "\r\n");
               }
            }
            // preset shot
            else if (outputValues[i] == VMI_Scene)
            {
               // -1 comes either from a failed number read or from the "Pre-positions not
               // configured" entry. The error message stops the rule, and ValidateGuiValues
               // returns that message.
               if (outputNumber[i] < 0)
               {
                  errorMsg = tr("Invalid output number");
                  return false;
               }

               // With a time range no scene command and no if clause are written, only the timer
               // definition. CreateValueMapOutput does not offer Scene for that input.
               if (!timerRange)
               {
                  // Example: number 3 gives (3 - 1) << 4 = 0x20, and 0x2000 + 0x20 = 0x2020.
                  // Number 1 gives 0x2000.
                  int objectId = 0x2000 + ((outputNumber[i] - 1) << 4);  // bid object is 0x2xx0
                  // The format produces four uppercase hex digits, so 0x2020 becomes "0x2020".
                  string objectIdStr = string.Format("0x{0:X4}", objectId);
                  srcContainer.Definitions.Add("BicomCommand shot" + outputNumber[i].ToString() +
                     ":={" + "Server(PtzSrv)" +
                     "ObjectId(" + objectIdStr + ")" +
                     "Operation(0x81)" +
                     "};\r\n");
               }

               if (defTime.Length > 0)
               {
                  srcContainer.Definitions.Add(commentPrefix + defTime + " //r" +
                     rule.ToString() + "\r\n");
               }

               if (!timerRange)
               {
                  // SetControlValue recognises this clause by "shot" and reads the number after
                  // "then shot".
                  srcContainer.IfClauses.Add(
                     commentPrefix + inputVar + " then shot" + outputNumber[i].ToString() +
                     "; " + ruleKeyIndentifier + "\r\n");
               }
            }
            // monochrome
            else if (outputValues[i] == VMI_Monochrome)
            {
               // Monochrome ignores the output number. The same two command definitions are added
               // for every Monochrome output.
               srcContainer.Definitions.Add(
                  "BicomCommand cmdNightmodeOn:={Server(CameraSrv)ObjectId(0x0140)Payload(\"0x0001\")};\r\n");

               srcContainer.Definitions.Add(
                  "BicomCommand cmdNightmodeOff:={Server(CameraSrv)ObjectId(0x0140)Payload(\"0x0000\")};\r\n");


               if (defTime.Length > 0)
               {
                  srcContainer.Definitions.Add(commentPrefix + defTime + " //r" +
                     rule.ToString() + "\r\n");
               }

               // The command names contain "Nightmode", which is the text SetControlValue tests to
               // recognise a Monochrome output.
               srcContainer.IfClauses.Add(
                  commentPrefix + inputVar + " then cmdNightmodeOn else cmdNightmodeOff; " + ruleKeyIndentifier + "\r\n");
            }
         }
         return true;
      }

      /// <summary>
      /// OnValueChanged handler
      /// </summary>
      /// <param name="dbes"></param>
      /// <param name="idc"></param>
      /// <param name="key"></param>
      public static void OnValueChanged(
         DynBoolEngineScript dbes,
         IDynControl idc,
         string key
      )
      {
         // A change of input only updates which time controls are shown.
         if (key.StartsWith("alarmrules.Input["))
         {
            CheckDisableControlsInput(dbes, idc);
            return;
         }

         if (key.StartsWith("alarmrules.Output["))
         {
            // Updates whether the matching number control is enabled before its value map and
            // value are rebuilt below.
            CheckDisableControlsOutput(dbes, idc);

            int ruleNr = -1;
            int outputNr = -1;
            // Extracts the rule and output indexes from the key. If the key cannot be parsed,
            // nothing more is done.
            if (!dbes.GetControlIndex(key, ref ruleNr, ref outputNr))
            {
               return;
            }
            // For rule 3, output 2 this key is "alarmrules.OutputNumber[3][2]".
            string outputNumberkey = "alarmrules.OutputNumber[" + ruleNr.ToString() + "][" + outputNr.ToString() + "]";
            IDynControl cboOutputNumber = dbes.GetSlave(outputNumberkey);
            // The number control is hidden when the output is "None" ("0").
            cboOutputNumber.Visible = (idc.ValueString != "0");

            // create the value map dynamically
            CreateValueMapOutputNumber(dbes, (IDevice)dbes.Devices[0], idc.ValueString, idc.MultipleValue, ruleNr, cboOutputNumber);

            if (cboOutputNumber.State == ControlState.Loading)
            {
               // The as-cast expects the number control to be a DynComboBox.
               IList items = (cboOutputNumber as DynComboBox).Items;
               if (items.Count > 0)
               {
                  // multiple selection with different values
                  cboOutputNumber.ValueString = (items[0] as ValueMapItem).Value;
               }
            }

            // The control is reset before the values are re-read from each device below.
            cboOutputNumber.Reset();

            // The new output type is passed as srcKey, so SrcKeyPassed only accepts a number from
            // a statement of that same type. Example: switching to Alarm output on a line "then
            // auxon5" ignores 5, and the number falls back to "1".
            foreach (IDevice device in dbes.Devices)
            {
               BesSectionAlarmRules section = dbes.GetSection(device, "alarmrules") as BesSectionAlarmRules;
               if (null != section)
               {
                  SetControlValue(dbes, device, section, cboOutputNumber, ruleNr, outputNr, idc.ValueString);
               }
            }
         }
      }

      /// <summary>
      /// Runs the same enable and visibility checks as OnValueChanged, but does not rebuild value
      /// maps or values.
      /// </summary>
      public static void CheckDisableControls(
         DynBoolEngineScript dbes,
         IDynControl iDynControl,
         string key
      )
      {
         if (key.StartsWith("alarmrules.Input["))
         {
            CheckDisableControlsInput(dbes, iDynControl);
            return;
         }
         if (key.StartsWith("alarmrules.Output["))
         {
            CheckDisableControlsOutput(dbes, iDynControl);
            return;
         }
      }

      /// <summary>
      /// Sets the value of the IDynControl
      /// </summary>
      /// <param name="dbes"></param>
      /// <param name="device"></param>
      /// <param name="besSection"></param>
      /// <param name="iDynControl"></param>
      /// <param name="alarmRuleNr"></param>
      /// <param name="outputNr"></param>
      /// <param name="srcKey"></param>
      private static void SetControlValue(
         DynBoolEngineScript dbes,
         IDevice device,
         BesSection besSection,
         IDynControl iDynControl,
         int alarmRuleNr,
         int outputNr,
         string srcKey = null
      )
      {
         // Returns at once for a control that GetSlave did not find.
         if (iDynControl == null)
         {
            return;
         }

         // a value has already been searched
         string alarmRuleString = "r" + alarmRuleNr.ToString() + "_o";
         string value = "";

         // The target is the control's "alarmrules..." key, and the branches below test it by
         // prefix.
         string controlTarget = ControlManagerTools.GetTarget(iDynControl.Info.ID);

         // fill value
         // enabled
         if (controlTarget.StartsWith("alarmrules.Enabled"))
         {
            // Enabled is true only if the statement for output 1, or failing that output 2, exists
            // and is not commented out.
            value = "false";
            BesObject besObject = dbes.GetBesObjectByComment(besSection, alarmRuleString + "1", BesObject.BesObjectType.Statement);
            if (besObject == null)
            {
               besObject = dbes.GetBesObjectByComment(besSection, alarmRuleString + "2", BesObject.BesObjectType.Statement);
            }
            if (besObject != null && !besObject.IsComment)
            {
               value = "true";
            }
         }
         // cboInput
         else if (controlTarget.StartsWith("alarmrules.Input"))
         {
            // The input is read from whichever output statement exists, because both outputs of a
            // rule share the same condition.
            value = "";

            BesObject besObject = null;
            // search in "o1" or in "o2"
            for (int i = 1; i <= 2; i++)
            {
               besObject = dbes.GetBesObjectByComment(besSection, alarmRuleString + i.ToString(), BesObject.BesObjectType.Statement);
               if (null != besObject)
               {
                  break;
               }
            }

            // look which input

            if (null != besObject)
            {
               // The statement's source line is then matched by text, for example "//if(Input(2))
               // then auxon5; //r1_o1".
               string lineSrcCode = dbes.GetLineSrcCode(besObject);

               int inputNumber = 0;

               // The first match wins. Inputs 1 to 7 and manipulation alarm 1 are tested by name, and
               // other input or manipulation alarm numbers are read from the source. "Input(1)" is
               // tested before "Input(10)"-style text would be, and the Motion test comes before Connect.
               if (lineSrcCode.Contains("Input(1)"))
               {
                  value = "Input1";
               }
               else if (lineSrcCode.Contains("Input(2)"))
               {
                  value = "Input2";
               }
               else if (lineSrcCode.Contains("Input(3)"))
               {
                  value = "Input3";
               }
               else if (lineSrcCode.Contains("Input(4)"))
               {
                  value = "Input4";
               }
               else if (lineSrcCode.Contains("Input(5)"))
               {
                  value = "Input5";
               }
               else if (lineSrcCode.Contains("Input(6)"))
               {
                  value = "Input6";
               }
               else if (lineSrcCode.Contains("Input(7)"))
               {
                  value = "Input7";
               }
               else if (GetNumberFromSrc(lineSrcCode, "Input(", ref inputNumber))
               {
                  // Covers input numbers above 7, read from the digits after "Input(".
                  value = "Input" + inputNumber.ToString();
               }
               else if (lineSrcCode.Contains(VMI_Motion))
               {
                  value = VMI_Motion;
               }
               else if (lineSrcCode.Contains(VMI_Connect))
               {
                  value = VMI_Connect;
               }
               else if (lineSrcCode.Contains("ManipulationAlarm(1)"))
               {
                  value = "ManipulationAlarm1";
               }
               else if (GetNumberFromSrc(lineSrcCode, VMI_ManipulationAlarm + "(", ref inputNumber))
               {
                  value = VMI_ManipulationAlarm + inputNumber.ToString();
               }
               else if (lineSrcCode.Contains("IsActivated(time"))
               {
                  value = VMI_Time;
               }
               else if (lineSrcCode.Contains("IsActivated(range"))
               {
                  value = VMI_TimeRange;
               }
               else if (lineSrcCode.Contains(VMI_NightMode))
               {
                  value = VMI_NightMode;
               }
            }
            // When no statement matched, the code uses "Input1" if the value map contains it, and
            // otherwise the map's first key. Example: a device with no digital inputs and a map
            // starting with "NightMode" gets "NightMode".
            if (value.Length == 0)
            {
               value = "Input1";

               object valueMap = iDynControl.Get("valuemap");
               // This tests the whole map string, so any occurrence of "Input1" in it counts as a
               // match.
               if (valueMap != null && !valueMap.ToString().Contains(value))
               {
                  value = iDynControl.Get("vmfirstkey").ToString();
               }
            }
         }
         // cboTimeBegin / cboTimeEnd
         else if (controlTarget.StartsWith("alarmrules.TimeBegin[")
         || controlTarget.StartsWith("alarmrules.TimeEnd["))
         {
            value = "";
            // Selects the timer parameter to read from the rule's timer definition.
            string parameterToSearch = controlTarget.StartsWith("alarmrules.TimeBegin[") ? "timebegin" : "timeend";

            BesObject besObject = null;

            for (int i = 1; i <= 2; i++)
            {
               // Searches for a keyword object by the comment "r" plus the rule number, which
               // matches the " //r3"-style suffix that Save adds to timer definitions.
               besObject = dbes.GetBesObjectByComment(besSection, "r" + alarmRuleNr.ToString(), BesObject.BesObjectType.Keyword);
               if (null != besObject)
               {
                  break;
               }
            }

            // look at defTime param
            if (null != besObject && besObject.Type == BesObject.BesObjectType.Keyword)
            {
               // Only keyword objects carry the TimeBegin and TimeEnd parameters read here.
               BesKeyword besKeyword = (BesKeyword)besObject;
               if (null != besKeyword)
               {
                  BesParam besParam = besKeyword.GetParam(parameterToSearch);
                  if (null != besParam)
                  {
                     if (besParam.Values.Count > 0)
                     {
                        // Only the first parameter value is used. A rule without a timer leaves
                        // value empty, so the final AddValue and backup are skipped for this
                        // control.
                        value = besParam.Values[0].ToString();
                     }
                  }
               }
            }
         }
         // cboOutput1 / cboOutput2
         else if (controlTarget.StartsWith("alarmrules.Output["))
         {
            value = "";

            // Each output has its own statement, found by the full marker, for example "r3_o2".
            BesObject besObject = dbes.GetBesObjectByComment(besSection, alarmRuleString + outputNr.ToString(), BesObject.BesObjectType.Statement);
            // look which output is defined
            if (null != besObject)
            {
               string lineSrcCode = dbes.GetLineSrcCode(besObject);

               // The order of the tests matters. A time-range AUX on line "then auxon5 else
               // auxoff5" matches "then auxon". An AUX off line "then auxoff5 else auxon5" does
               // not contain "then auxon", so it falls to the next test.
               if (lineSrcCode.Contains("Relay"))
               {
                  value = VMI_AlarmOutput;
               }
               else if (lineSrcCode.Contains("then auxon"))
               {
                  value = VMI_AUXon;
               }
               else if (lineSrcCode.Contains("then auxoff"))
               {
                  value = VMI_AUXoff;
               }
               else if (lineSrcCode.Contains("shot"))
               {
                  value = VMI_Scene;
               }
               else if (lineSrcCode.Contains("Nightmode"))
               {
                  value = VMI_Monochrome;
               }
            }

            if (value.Length == 0)
            {
               // An output with no statement shows "None".
               value = "0";
            }
         }
         // nudOutputNumber
         else if (controlTarget.StartsWith("alarmrules.OutputNumber["))
         {
            value = "";

            BesObject besObject = dbes.GetBesObjectByComment(besSection, alarmRuleString + outputNr.ToString(), BesObject.BesObjectType.Statement);
            // look which output number
            if (null != besObject)
            {
               string lineSrcCode = dbes.GetLineSrcCode(besObject);
               int number = 0;

               // Reads the digits after the matched text, so "then auxon18 else auxoff18" gives
               // 18. Each branch also requires that srcKey is absent or equal to the type.
               if (GetNumberFromSrc(lineSrcCode, "then auxon", ref number) && SrcKeyPassed(srcKey, VMI_AUXon))
               {
                  value = number.ToString();
               }
               else if (GetNumberFromSrc(lineSrcCode, "then auxoff", ref number) && SrcKeyPassed(srcKey, VMI_AUXoff))
               {
                  value = number.ToString();
               }
               else if (GetNumberFromSrc(lineSrcCode, "then Relay(", ref number) && SrcKeyPassed(srcKey, VMI_AlarmOutput))
               {
                  value = number.ToString();
               }
               else if (GetNumberFromSrc(lineSrcCode, "then shot", ref number) && SrcKeyPassed(srcKey, VMI_Scene))
               {
                  value = number.ToString();
               }
            }

            if (value.Length == 0)
            {
               // Falls back to "1" when no number was found or when srcKey rejected every match.
               value = "1";
            }
         }

         if (value.Length > 0)
         {
            // The value is added to the control and backed up under the device and control ID.
            // Nothing is added or backed up for an empty value.
            iDynControl.AddValue(null, value, null);
            dbes.MakeValueBackup(value, device, iDynControl.Info.ID);
         }
      }

      /// <summary>
      /// Creates the value map control for 'Alarm input' dynamically. This must be done 
      /// because it depends on the capabilities of the device. If the device is a moving 
      /// device, new entries must be added in the value map list because here are only 
      /// the IVA functions, but no devices
      /// </summary>
      /// <param name="dbes"></param>
      private static void CreateValueMapInput(
         DynBoolEngineScript dbes)
      {
         // The digital inputs come from the first device only, as in CreateValueMapAlarmInput.
         string ret = CreateValueMapAlarmInput(dbes.Devices);
         if (ret.Length > 0)
         {
            // The separator is only added when there are inputs, so the map does not start with
            // '|'.
            ret += "|";
         }

         // On SettingsMc the DNS is always grayed out
         if (GuardedConvert.ToBoolean(DynLayoutTools.GetImagePipeFeature(dbes.Devices, dbes.Info.IDynParentControl.IResourceView, "DayNightSwitch")))
         {
            // Day/Night is offered only when the image pipe reports the "DayNightSwitch" feature.
            ret += "NightMode=" + tr("Day/Night") + "|";
         }
         // lets see if connection or iva is set
         ret += string.Format(tr("{0}=IVA/MOTION+|{1}=Connection|{2}=Time|{3}=Time range"),
            VMI_Motion, VMI_Connect, VMI_Time, VMI_TimeRange);

         // we get a possible additional value map item
         // after the other items
         string moreVmiManipulationAlarm = CreateValueMapItemManipulationAlarm(dbes.Devices);
         // Example for two inputs, the day/night feature and one manipulation entry, before
         // translation: "Input1=Alarm Input 1|Input2=Alarm Input
         // 2|NightMode=Day/Night|Motion=IVA/MOTION+|Connect=Connection|Time=Time|TimeRange=Time
         // range|ManipulationAlarm1=Manipulation alarm 1".
         if (moreVmiManipulationAlarm.Length > 0)
         {
            ret += "|" + moreVmiManipulationAlarm;
         }

         for (int i = 1; i <= 7; i++)
         {
            // All seven input controls get the same map.
            dbes.GetSlave(string.Format("alarmrules.Input[{0}]", i)).SetAttribute("valuemap", ret);
         }
      }

      /// <summary>
      /// Creates the value map control for 'Alarm output' dynamically. This must be done 
      /// because it depends on the capabilities of the device. If DNS is configured for 
      /// day and night mode, another entry must be added in the list
      /// </summary>
      /// <param name="dbes"></param>
      /// <param name="inputControlValue"></param>
      /// <param name="alarmRuleNr"></param>
      private static void CreateValueMapOutput(
         DynBoolEngineScript dbes,
         string inputControlValue,
         int alarmRuleNr
      )
      {
         // "0=None" is always the first entry, which matches the "0" default used for outputs.
         string ret = "0=" + tr("None") + "|";

         // Alarm output is offered only when the "digitaloutputcount" placeholder is above zero.
         if( GuardedConvert.ToInt32( DynLayoutTools.GetPlaceholderValue( dbes.Info.IDynParentControl.IResourceView, "digitaloutputcount" ) ) > 0 )
            ret += "AlarmOutput=" + tr("Alarm output") + "|";

         ret += string.Format(tr("{0}=AUX on|{1}=AUX off"),
            VMI_AUXon, VMI_AUXoff);

         // Hide pre-position tour in rule list if option time is selected
         if (inputControlValue != VMI_TimeRange)
         {
            // Pre-position is also left out when RcppUtil.ContainsDevice reports an
            // RcpJpegIntegrated device among the targets.
            if (!RcppUtil.ContainsDevice( dbes.Info.IDynParentControl.IResourceView.Targets.Devices, new DeviceType[] { DeviceType.RcpJpegIntegrated } ))
            {
               ret += "|Scene=" + tr("Pre-position");
            }
         }

         // Monochrome uses the same "DayNightSwitch" test as the Day/Night input.
         if (GuardedConvert.ToBoolean(DynLayoutTools.GetImagePipeFeature(dbes.Devices, dbes.Info.IDynParentControl.IResourceView, "DayNightSwitch")))
         {
            ret += "|Monochrome=" + tr(VMI_Monochrome);
         }

         // Both outputs of a rule get the same map.
         dbes.GetSlave(string.Format("alarmrules.Output[{0}][1]", alarmRuleNr)).SetAttribute("valuemap", ret);
         dbes.GetSlave(string.Format("alarmrules.Output[{0}][2]", alarmRuleNr)).SetAttribute("valuemap", ret);
      }

      /// <summary>
      /// Creates the value map control for 'Alarm output number' dynamically. This must be done 
      /// because it depends on the capabilities of the device. Entries must be added in the value map
      /// list depending on the capabilities of the device.
      /// </summary>
      /// <param name="dbes"></param>
      /// <param name="device"></param>
      /// <param name="outputControlValue"></param>
      /// <param name="multiple"></param>
      /// <param name="alarmRuleNr"></param>
      /// <param name="outputNumber"></param>
      private static void CreateValueMapOutputNumber(
         DynBoolEngineScript dbes,
         IDevice device,
         string outputControlValue,
         bool multiple,
         int alarmRuleNr,
         IDynControl outputNumber
      )
      {
         // This only ever sets MultipleValue and never clears it.
         if (multiple)
         {
            outputNumber.MultipleValue = true;
         }

         // Do not disable the comobox automatically
         // In specific cases overwrite the AlwaysDisabled member
         // property manually or by ovrwriting Enable(bool enable) method
         bool disableControl = true;

         // Create alarm output map
         // Notes:
         // Do not add '=' (equal) in texts or names due to problems in parsing this string to a collection
         // Do not add '|' (pipe) in texts or names since it is used as separator between list items
         List<int> visibleOutputIDcoll = new List<int> { 7, 8, 67, 80 };
         // If valueMap stays null, the control keeps whatever value map it had before.
         string valueMap = null;

         switch (outputControlValue)
         {
            // Create output number map for alarm output
            case VMI_AlarmOutput:
               // The alarm output numbers come from the given device only, through a one-item
               // list.
               ArrayList localDevices = new ArrayList();
               localDevices.Add(device);
               valueMap = CreateValueMapLocalOutputs(localDevices);
               break;
            case VMI_AUXon:
            case VMI_AUXoff:

               // Create output number map for the aux commands
               if (device.TypeInfo.TypeScheme == TypeSchemeEn.RcppDeviceIDjson)
               {
                  // Devices using the JSON type scheme start from every AUX number in
                  // AlarmOutputMap, and numbers are then removed for capabilities the device
                  // lacks.
                  visibleOutputIDcoll = new List<int> { 1, 2, 7, 8, 18, 20, 24, 26, 43, 50, 52, 54, 57, 60, 67, 68, 78, 80, 86, 87, 102, 103, 104, 105 };
                  ConfDeviceCapabilities capa;
                  // Without RCP capabilities none of the capability removals below happen.
                  if (device.Capabilities.TryGetRcpp(out capa))
                  {
                     ImagePipeFeatures imagePipeFeatures = capa.ImagePipeFeaturesCollection.GetItem(1);
                     if (!capa.AutoTracker)
                     {
                        visibleOutputIDcoll.Remove(78);
                     }
                     // A missing image pipe feature item counts as no WDR, which removes 26.
                     if (imagePipeFeatures == null || !imagePipeFeatures.WDR)
                     {
                        visibleOutputIDcoll.Remove(26);
                     }
                     if (capa.BiComDeviceCapabilities.StabilizationMode == 0)
                     {
                        visibleOutputIDcoll.Remove(24);
                     }
                     if (!capa.PtzCamera)
                     {
                        visibleOutputIDcoll.Remove(1);
                        visibleOutputIDcoll.Remove(2);
                        visibleOutputIDcoll.Remove(18);
                        visibleOutputIDcoll.Remove(86);
                     }
                     if (capa.BiComDeviceCapabilities.Wiper == 0)
                     {
                        visibleOutputIDcoll.Remove(102);
                        visibleOutputIDcoll.Remove(103);
                        visibleOutputIDcoll.Remove(104);
                        visibleOutputIDcoll.Remove(105);
                     }
                  }

                  BiComValue illuminatorValue = device.GetBiComValue("bicom:0004041201us");
                  if (illuminatorValue != null)
                  {
                     ushort illuminator = illuminatorValue.GetUInt16();
                     // Number 68 stays only for illuminator values 3, 4 and 5, and 54 only for 2,
                     // 4 and 5. For example, 2 keeps 54 and removes 68, and a missing value keeps
                     // both.
                     if (illuminator != 3 && illuminator != 4 && illuminator != 5)
                     {
                        visibleOutputIDcoll.Remove(68);
                     }
                     if (illuminator != 2 && illuminator != 4 && illuminator != 5)
                     {
                        visibleOutputIDcoll.Remove(54);
                     }
                  }
               }
               else
               {
                  // Other devices are handled by type. Some cases set a finished map directly; the
                  // others extend the default list {7, 8, 67, 80}.
                  switch (device.Type)
                  {
                     case DeviceType.RcpJpegIntegrated:
                        // This fixed map shows the numbers themselves as texts instead of the
                        // names from AlarmOutputMap.
                        valueMap = "20=20|24=24|43=43|57=57|80=80";
                        break;
                     case DeviceType.RcpDevice0041:
                     case DeviceType.RcpDevice0045:
                        valueMap = DynUtil.ComposeValueMap(AlarmOutputMap, "1|2|8|18|20|24|43|57|80", true);
                        break;
                     case DeviceType.RcpDevice0029:
                     case DeviceType.RcpDevice004A:
                     case DeviceType.RcpDevice0052:
                        // The higher firmware threshold is tested first, so a device at or above
                        // 0x0610 gets the longest list.
                        if (RcppUtil.IsDeviceFirmwareVersion(device, ">=", 0x0610u))
                        {
                           valueMap = DynUtil.ComposeValueMap(AlarmOutputMap, "1|2|8|18|20|24|43|50|52|57|60|67|78|80|86|87", true);
                        }
                        else if (RcppUtil.IsDeviceFirmwareVersion(device, ">=", 0x0552u))
                        {
                           valueMap = DynUtil.ComposeValueMap(AlarmOutputMap, "1|2|8|18|20|24|43|57|78|80|86|87", true);
                        }
                        else
                        {
                           valueMap = DynUtil.ComposeValueMap(AlarmOutputMap, "1|2|8|18|20|24|43|57|80", true);
                        }
                        break;
                     case DeviceType.RcpDevice004D:
                     case DeviceType.RcpDevice009D:
                     case DeviceType.RcpDevice014D:
                     case DeviceType.RcpDevice024D:
                     case DeviceType.RcpDevice1200004D:
                        uint variantId = device.GetVariantIdOrSubmodelType();
                        // A variant ID of at least 6 adds 24 to the list for these types.
                        if (variantId >= 6u)
                        {
                           if (RcppUtil.IsDeviceFirmwareVersion(device, ">=", 0x0610u))
                           {
                              valueMap = DynUtil.ComposeValueMap(AlarmOutputMap, "1|2|7|8|18|20|24|43|50|52|57|60|67|78|80|86|87", true);
                           }
                           else
                           {
                              valueMap = DynUtil.ComposeValueMap(AlarmOutputMap, "1|2|7|8|18|20|24|43|50|52|57|78|80|86|87", true);
                           }
                        }
                        else if (RcppUtil.IsDeviceFirmwareVersion(device, ">=", 0x0610u))
                        {
                           valueMap = DynUtil.ComposeValueMap(AlarmOutputMap, "1|2|7|8|18|20|43|50|52|57|60|67|78|80|86|87", true);
                        }
                        else
                        {
                           valueMap = DynUtil.ComposeValueMap(AlarmOutputMap, "1|2|7|8|18|20|43|57|78|80|86|87", true);
                        }
                        break;
                     case DeviceType.RcpDevice0080:
                     case DeviceType.RcpDevice0088:
                     case DeviceType.RcpDevice0089:
                     case DeviceType.RcpDevice0099:
                     case DeviceType.RcpDevice009A:
                     case DeviceType.RcpDevice009B:
                        // For these types the list becomes 7, 8, 67, 80, 1, 18, 50, 52, 60, plus
                        // any illuminator additions below.
                        visibleOutputIDcoll.AddRange(new int[] { 1, 18, 50, 52, 60 });
                        break;
                     case DeviceType.RcpDevice009C:
                     case DeviceType.RcpDevice00A3:
                     case DeviceType.RcpDevice00AE:
                     case DeviceType.RcpDevice00AF:
                     case DeviceType.RcpDevice0172:
                     case DeviceType.RcpDevice01A9:
                     case DeviceType.RcpDevice02A9:
                     case DeviceType.RcpDevice0372:
                        visibleOutputIDcoll.AddRange(new int[] { 1, 2, 18, 20, 24, 43, 57, 60, 78, 86, 87, 102, 103, 104, 105 });
                        if (RcppUtil.IsDeviceFirmwareVersion(device, ">=", 0x0610u))
                        {
                           visibleOutputIDcoll.AddRange(new int[] { 50, 52 });
                        }
                        break;
                     case DeviceType.RcpDevice0173:
                     case DeviceType.RcpDevice0273:
                        visibleOutputIDcoll.AddRange(new int[] { 20, 24, 26, 43, 57, 87 });
                        if (RcppUtil.IsDeviceFirmwareVersion(device, ">=", 0x0611u))
                        {
                           visibleOutputIDcoll.AddRange(new int[] { 50, 52, 60 });
                        }
                        break;
                     case DeviceType.RcpDevice00AA:
                        visibleOutputIDcoll.AddRange(new int[] { 1, 2, 18, 20, 24, 43, 50, 52, 57, 60, 78, 86, 87 });
                        break;
                     default:
                        // Unlisted types get a fixed numeric map.
                        valueMap = "1=1|8=8|18=18|20=20|24=24|43=43|57=57|80=80";
                        break;
                  }

                  // Unlike the JSON branch, this branch adds illuminator numbers: 2 adds 54, 3
                  // adds 68, and 4 or 5 add both.
                  BiComValue illuminatorValue = device.GetBiComValue("bicom:0004041201us");
                  if (illuminatorValue != null)
                  {
                     switch (illuminatorValue.GetUInt16())
                     {
                        case 2:
                           visibleOutputIDcoll.Add(54);
                           break;
                        case 3:
                           visibleOutputIDcoll.Add(68);
                           break;
                        case 4:
                        case 5:
                           visibleOutputIDcoll.Add(54);
                           visibleOutputIDcoll.Add(68);
                           break;
                        default:
                           break;
                     }
                  }
               }

               // Only cases that left valueMap null get a map built from the list, so the list and
               // illuminator additions count only for those.
               if (valueMap == null)
               {
                  valueMap = DynUtil.ComposeValueMap(AlarmOutputMap, visibleOutputIDcoll, true);
               }
               break;
            case VMI_Scene:

               // Create output number map for scene

               int tableSizeMax = 128; // default max number of prepositions
               // Platforms from LPC up to, but not including, Invalid allow 256 pre-position
               // slots; all others allow 128.
               if (device.TypeInfo.Platform >= PlatformTypeEn.LPC && device.TypeInfo.Platform < PlatformTypeEn.Invalid)
               {
                  tableSizeMax = 256;
               }
               int[] prePositionCount = new int[tableSizeMax];

               // Counts, for each pre-position index, how many entries of the collection have it
               // set.
               foreach (KeyValuePair<IDevice, BiComValPrePosition> pair in dbes.BiComValPrePositionCollection)
               {
                  List<int> prePositionList = pair.Value.PrePositionSetList;
                  if (prePositionList.Count > 0)
                  {
                     foreach (int prePositionNr in prePositionList)
                     {
                        prePositionCount[prePositionNr]++;
                     }
                  }
               }

               // count every occurrence of the single pre positions and add the value to the count value map
               string countValueMapStr = "";
               string defaultValue = null;
               if (dbes.BiComValPrePositionCollection.Count > 0)
               {
                  for (int i = 0; i < tableSizeMax; i++)
                  {
                     if (i >= prePositionCount.Length)
                     {
                        break;
                     }
                     // An index is kept only when its count equals the number of entries in the
                     // collection.
                     if (prePositionCount[i] == dbes.BiComValPrePositionCollection.Count)
                     {
                        if (countValueMapStr.Length > 0)
                        {
                           countValueMapStr += "|";
                        }
                        if (defaultValue == null)
                        {
                           // The first kept entry becomes the control's default value.
                           defaultValue = (i + 1).ToString();
                        }
                        countValueMapStr += (i + 1).ToString() + "=" + (i + 1).ToString();
                     }
                  }
               }

               // When no entry is kept, or the collection is empty, the single entry "-1" is shown
               // and the control is locked. A Scene output with -1 then fails in
               // SaveSectionAlarmRules.
               if (string.IsNullOrEmpty(countValueMapStr))
               {
                  // nothing in common
                  countValueMapStr = string.Format("-1={0}", tr("Pre-positions not configured"));
                  defaultValue = "-1";
               }
               valueMap = countValueMapStr;

               if (defaultValue != null)
               {
                  outputNumber.ValueString = defaultValue;
               }

               if (defaultValue == "-1")
               {
                  // Locking shows the same message as the map entry, and disableControl is
                  // cleared.
                  outputNumber.LockControl( tr( "Pre-positions not configured" ) );
                  disableControl = false;
               }

               break;
            default:
               break;
         }
         // A null map, for example for "None" or Monochrome, leaves the control's map as it was.
         if (valueMap != null)
         {
            outputNumber.SetAttribute( "valuemap", valueMap );
         }
         if (disableControl)
         {
            outputNumber.AlwaysDisabled = outputNumber.AlwaysDisabled;
         }
      }

      /// <summary>
      /// Creates the value map for the alarm input dynamically
      /// </summary>
      /// <param name="devices"></param>
      /// <returns></returns>
      private static string CreateValueMapAlarmInput(
         ArrayList devices)
      {
         // A null or empty device list gives an empty map, and CreateValueMapInput then skips its
         // separator.
         if (devices == null || devices.Count == 0)
         {
            return "";
         }

         string ruleInputValueMap = "";
         // Only the first device's digital input count is used.
         int count = ((IDevice)(devices[0])).Capabilities.DigitalInputCount;

         if (count == 0)
         {
            return "";
         }
         for (int i = 1; i <= count; i++)
         {
            if (ruleInputValueMap.Length > 0)
            {
               ruleInputValueMap += "|";
            }
            // Example: a count of 2 gives "Input1=Alarm Input 1|Input2=Alarm Input 2". The keys
            // are the "Input" plus number form parsed in SaveSectionAlarmRules.
            ruleInputValueMap += string.Format(tr("Input{0}=Alarm Input {0}"), i);
         }
         return ruleInputValueMap;

      }

      /// <summary>
      /// Creates the value map for the manipulation alarm within the alarm input dynamically
      /// </summary>
      /// <param name="devices"></param>
      /// <returns></returns>
      private static string CreateValueMapItemManipulationAlarm(
         ArrayList devices)
      {
         // An empty list gives no manipulation alarm entries.
         if (devices.Count == 0)
         {
            return "";
         }

         UInt32ValueContainer uint32ValueContainer = new UInt32ValueContainer();
         RcpPlusValue rcpPlusValue = null;

         // find the count of manipulation list entries
         foreach (IDevice device in devices)
         {
            rcpPlusValue = device.GetDeviceValue(2801); // bid of manipulation entry count
            if (rcpPlusValue == null)
            {
               // If any device lacks the value, no manipulation alarm entry is offered at all.
               return "";
            }
            // The container receives one value per device. The code then rejects the result when
            // MultipleValue is set.
            uint32ValueContainer.Value = rcpPlusValue.GetUInt32(0);
         }

         // we return when there is a list not available on at least one device
         // or if we have zero list entries on any device, returns the 
         // value map item without any entries
         if (uint32ValueContainer.MultipleValue
         || uint32ValueContainer.Value == 0)
         {
            // Devices that disagree on the count, or a count of zero, give no entries.
            return "";
         }

         // first we fill the value map to return
         string ret = "";

         // Example: a count of 2 gives "ManipulationAlarm1=Manipulation alarm
         // 1|ManipulationAlarm2=Manipulation alarm 2".
         for (int i = 1; i <= uint32ValueContainer.Value; i++)
         {
            if (ret.Length > 0)
            {
               ret += "|";
            }
            ret += string.Format(tr("{0}{1}=Manipulation alarm {1}"),
               VMI_ManipulationAlarm, i);
         }

         return ret;
      }

      /// <summary>
      /// Creates the output number map item for the output of the local alarm inputs (alarm output)
      /// </summary>
      /// <param name="devices"></param>
      /// <returns></returns>
      private static string CreateValueMapLocalOutputs(
         ArrayList devices)
      {
         // An empty list or a device with no digital outputs gives an empty map, which leaves the
         // control's earlier map in place.
         if (devices.Count == 0)
         {
            return "";
         }

         int outputCount = ((IDevice)devices[0]).Capabilities.DigitalOutputCount;
         if (outputCount == 0)
         {
            return "";
         }

         string ret = "";
         for (int i = 1; i <= outputCount; i++)
         {
            if (ret.Length > 0)
            {
               ret += "|";
            }
            // Example: 3 outputs give "1=1|2=2|3=3".
            ret += string.Format("{0}={0}", i);
         }
         return ret;
      }

      private static void CheckDisableControlsInput(
         DynBoolEngineScript dbes,
         IDynControl idc
      )
      {
         int alarmRuleNr = -1;
         int outputNr = -1;

         // Works out the rule number from the control ID, and returns if the ID cannot be parsed.
         if (!dbes.GetControlIndex(idc.Info.ID, ref alarmRuleNr, ref outputNr))
         {
            return;
         }

         bool disableTimeBegin;
         bool disableTimeEnd;

         // Time shows only the begin control, TimeRange shows both, and any other input hides
         // both.
         switch (idc.ValueString)
         {
            case VMI_Time:
               disableTimeBegin = false;
               disableTimeEnd = true;
               break;
            case VMI_TimeRange:
               disableTimeBegin = false;
               disableTimeEnd = false;
               break;
            default:
               disableTimeBegin = true;
               disableTimeEnd = true;
               break;
         }

         dbes.GetSlave("alarmrules.TimeBegin[" + alarmRuleNr.ToString() + "]").Visible = !disableTimeBegin;
         dbes.GetSlave("alarmrules.TimeEnd[" + alarmRuleNr.ToString() + "]").Visible = !disableTimeEnd;
      }

      private static void CheckDisableControlsOutput(
         DynBoolEngineScript dbes,
         IDynControl idc
      )
      {
         int alarmRuleNr = -1;
         int outputNr = -1;

         if (!dbes.GetControlIndex(idc.Info.ID, ref alarmRuleNr, ref outputNr))
         {
            return;
         }

         // For rule 2, output 1 this is "alarmrules.OutputNumber[2][1]".
         IDynControl cboOutputNumber = dbes.GetSlave("alarmrules.OutputNumber[" + alarmRuleNr.ToString() + "][" + outputNr.ToString() + "]");
         if (cboOutputNumber == null)
         {
            return;
         }

         // While the output shows values that differ between devices, the number control stays
         // disabled.
         if (idc.MultipleValue)
         {
            cboOutputNumber.AlwaysDisabled = true;
            return;
         }

         // Every device must report RCP capabilities with BicomDome set; one device that does not
         // is enough to disable the number for Alarm output. With no devices the flag stays true.
         bool allDevicesCanAlarmOutput = true;

         foreach (IDevice device in dbes.Devices)
         {
            ConfDeviceCapabilities capa;
            if (!device.Capabilities.TryGetRcpp(out capa)
            || !capa.BicomDome)
            {
               allDevicesCanAlarmOutput = false;
               break;
            }
         }

         switch (idc.ValueString)
         {
            // "None" and Monochrome use no number, so the control is disabled for them.
            case "0":
            case VMI_Monochrome:
               cboOutputNumber.AlwaysDisabled = true;
               break;
            case VMI_AlarmOutput:
               if (allDevicesCanAlarmOutput)
               {
                  cboOutputNumber.AlwaysDisabled = false;
               }
               else
               {
                  cboOutputNumber.AlwaysDisabled = true;
               }
               break;
            // AUX on, AUX off and Scene always allow a number.
            default:
               cboOutputNumber.AlwaysDisabled = false;

               break;
         }
      }

      /// <summary>
      /// Checks if the keys are the same
      /// </summary>
      /// <param name="srcKey1"></param>
      /// <param name="srcKey2"></param>
      /// <returns></returns>
      private static bool SrcKeyPassed( string srcKey1, string srcKey2 )
      {
         // A null or empty key on either side accepts any match, which is how SetControlValue
         // behaves when called without srcKey.
         if( string.IsNullOrEmpty( srcKey1 ) || string.IsNullOrEmpty( srcKey2 ) || srcKey1.Length == 0 || srcKey2.Length == 0 )
         {
            return true;
         }

         // Otherwise the keys must match exactly: ("AlarmOutput", "AUXon") gives false.
         return srcKey1 == srcKey2;
      }

      public string ValidateGuiValues(DynBoolEngineScript dbes, IDevice device)
      {
         // Returns null, meaning no error, for devices without a manager.
         if (!dbes.BesManager.ContainsKey(device))
         {
            return null;
         }

         BesSection boolEngineSection = dbes.GetSection(device, "alarmrules");

         // The generated code is discarded; only whether each rule succeeds matters here.
         SrcContainer srcContainer = new SrcContainer();
         string errorMsg = null;
         for (int alarmRuleNr = 1; alarmRuleNr <= 7; alarmRuleNr++)
         {
            // Stops at the first failing rule. A failed control read does not set errorMsg, so in
            // that case null is returned, just as for success.
            if (!SaveSectionAlarmRules(dbes, device, alarmRuleNr, srcContainer, ref errorMsg))
            {
               return errorMsg;
            }
         }

         return null;
      }
   }
}

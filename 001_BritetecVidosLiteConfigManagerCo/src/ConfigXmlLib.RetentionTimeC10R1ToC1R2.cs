/*
 * Keeps each suffix's retention value, stored in seconds under a CONF_RECORDING_RETENTION_TIME_
 * key, in step with two edit fields: an RRT_ count and an RRT_RANGE_ unit, where unit 0 means
 * hours (3600 seconds) and unit 1 means days (86400 seconds). The C10R1 block has only its two
 * edit handlers. From C11R1 on, each suffix also has a received-values handler that splits the
 * seconds into count and unit, and a save handler that multiplies them back. Each suffix's edit
 * handlers put a definite value into any field left in the multiple-value state, flag the key as
 * changed and enable $buttonset. The handlers keep no state of their own; they share only the
 * named values read and written through Get, Set, MultipleValue, SetMultipleValue and SetChanged.
 */
using Garnerex.DormeTra.ConfigManager;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
            #region C10R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__E900ABEE198D34917C27DF3C7D59BC2AA23AF414
                        /// <summary>
                        /// Runs on a GUI action for the C10R1 RRT_RANGE_ unit field. It gives the
                        /// field a definite unit if it was mixed, flags the seconds key as changed
                        /// and enables $buttonset. It writes no seconds itself.
                        /// </summary>
                        private void HK_E900ABEE198D34917C27DF3C7D59BC2AA23AF414__OnGuiAction()
                        {
                            // In the conversions below, 0 is the hours unit, so a mixed unit
                            // becomes hours instead of staying undecided.
                            if (MultipleValue(@"RRT_RANGE_C10R1"))
                            {
                                Set(0,
                                    @"RRT_RANGE_C10R1");
                            }
                            // The flag is set on every action without comparing old and new
                            // values.
                            SetChanged(true,
                                @"CONF_RECORDING_RETENTION_TIME_C10R1");
                            // $buttonset is enabled after any action on this field, whatever value
                            // the field now holds.
                            Enable(true,
                                @"$buttonset");
                        }

            #endregion
            #region C10R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__64AF9D65A93D9A0A109567B6CEC5922309DE93DF
                        /// <summary>
                        /// Counterpart for the C10R1 RRT_ count field. It takes the same three
                        /// steps, but resets the count instead of the unit.
                        /// </summary>
                        private void HK_64AF9D65A93D9A0A109567B6CEC5922309DE93DF__OnGuiAction()
                        {
                            // Only the count is reset here. If the RRT_RANGE_ field is mixed, it
                            // stays mixed after this handler.
                            if (MultipleValue(@"RRT_C10R1"))
                            {
                                Set(0,
                                    @"RRT_C10R1");
                            }
                            SetChanged(true,
                                @"CONF_RECORDING_RETENTION_TIME_C10R1");
                            Enable(true,
                                @"$buttonset");
                        }

            #endregion
                #region C11R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__915ACB0777259DE3335D7FAD36890E0FA29A31EB
                        /// <summary>
                        /// Splits the received C11R1 value, taken from Value as seconds, into the
                        /// RRT_ count and RRT_RANGE_ unit fields. The branch order decides the
                        /// unit: zero first, then whole days, then whole hours. Anything else
                        /// leaves both fields mixed.
                        /// </summary>
                        private void HK_915ACB0777259DE3335D7FAD36890E0FA29A31EB__OnValuesReceived()
                        {
                            // If the stored key itself holds differing values, no single count can
                            // be shown. Both fields then take the multiple-value state and Value
                            // is never converted.
                            if (MultipleValue(@"CONF_RECORDING_RETENTION_TIME_C11R1"))
                            {
                                SetMultipleValue(@"RRT_C11R1", @"RRT_RANGE_C11R1");
                            }
                            else
                            if (ConvertToInt32(Value) == 0)
                            {
                                // Zero seconds shows as 0 hours. With unit 0, a later save writes
                                // 0 * 3600 = 0, so the value comes back unchanged.
                                Set(0,
                                    @"RRT_C11R1");
                                Set(0,
                                    @"RRT_RANGE_C11R1");
                            }
                            else
                            if (ConvertToInt32(Value) % 86400 == 0)
                            {
                                // Days are tested before hours because every multiple of 86400 is
                                // also a multiple of 3600. In the other order, 172800 would show
                                // as 48 hours instead of 2 days. Here 172800 / 86400 = 2 and the
                                // unit becomes 1. A negative multiple such as -86400 also lands
                                // here, since in C# -86400 % 86400 is 0, which shows -1 days.
                                Set(ConvertToInt32(Value) / 86400,
                                    @"RRT_C11R1");
                                Set(1,
                                    @"RRT_RANGE_C11R1");
                            }
                            else
                            if (ConvertToInt32(Value) % 3600 == 0)
                            {
                                // Only whole hours that are not whole days reach this branch. For
                                // 90000 seconds, 90000 % 86400 = 3600 fails the day test, then
                                // 90000 / 3600 = 25, so the fields show 25 with unit 0.
                                Set(ConvertToInt32(Value) / 3600,
                                    @"RRT_C11R1");
                                Set(0,
                                    @"RRT_RANGE_C11R1");
                            }
                            else
                            {
                                // Neither unit can show these seconds exactly, so both fields show
                                // the mixed state and saving leaves the stored seconds as they are.
                                SetMultipleValue(@"RRT_C11R1", @"RRT_RANGE_C11R1");
                            }
                        }
                        #endregion
                #region C11R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__6139BA1431CC2A15587E987711D4855E841E2A8B
                        /// <summary>
                        /// Writes the C11R1 seconds back from the two fields, the inverse of the
                        /// received-values handler above. It writes and flags the key only when
                        /// both fields are definite and the unit is 0 or 1.
                        /// </summary>
                        private void HK_6139BA1431CC2A15587E987711D4855E841E2A8B__OnSave()
                        {
                            // If either field is still mixed, the stored key is neither written
                            // nor flagged. This happens, for example, after 5400 seconds were
                            // received and fitted neither unit.
                            if (MultipleValue(@"RRT_C11R1") || MultipleValue(@"RRT_RANGE_C11R1"))
                                return;
                            // The unit chooses the multiplier. A unit other than 0 or 1 matches no
                            // case, so the switch ends without writing anything.
                            switch (ConvertToInt32(Get(@"RRT_RANGE_C11R1")))
                            {
                                case 0:
                                    // Unit 0 is hours, so a count of 25 becomes 25 * 3600 = 90000
                                    // seconds.
                                    Set(ConvertToInt32(Get(@"RRT_C11R1")) * 3600,
                                        @"CONF_RECORDING_RETENTION_TIME_C11R1");
                                    // In this handler the changed flag is only raised together
                                    // with a written value.
                                    SetChanged(true,
                                        @"CONF_RECORDING_RETENTION_TIME_C11R1");
                                    break;
                                case 1:
                                    // Unit 1 is days, so a count of 2 becomes 2 * 86400 = 172800
                                    // seconds. The received-values handler turns that back into 2
                                    // days.
                                    Set(ConvertToInt32(Get(@"RRT_C11R1")) * 86400,
                                        @"CONF_RECORDING_RETENTION_TIME_C11R1");
                                    SetChanged(true,
                                        @"CONF_RECORDING_RETENTION_TIME_C11R1");
                                    break;
                            }
                        }
                        #endregion
                #region C11R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__2B4E6B8334A7C5F06363F803176026C49D663EF0
                        /// <summary>
                        /// Handles an action on the C11R1 RRT_RANGE_ field. A mixed unit becomes 0
                        /// (hours), then the seconds key is flagged and $buttonset is enabled.
                        /// </summary>
                        private void HK_2B4E6B8334A7C5F06363F803176026C49D663EF0__OnGuiAction()
                        {
                            // Resetting the unit lets the save handler convert once the RRT_ count
                            // is definite too. While the count is still mixed, the save still
                            // returns without writing.
                            if (MultipleValue(@"RRT_RANGE_C11R1"))
                            {
                                Set(0,
                                    @"RRT_RANGE_C11R1");
                            }
                            // The key is flagged here, before any new seconds exist. The save
                            // handler later computes them from the two fields.
                            SetChanged(true,
                                @"CONF_RECORDING_RETENTION_TIME_C11R1");
                            Enable(true,
                                @"$buttonset");
                        }

                #endregion
                #region C11R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__AD0194BC49CFA0CE455A5F33CDD1F51D96B9C71F
                        /// <summary>
                        /// Handles an action on the C11R1 RRT_ count field. It mirrors the unit
                        /// handler above, but resets the count.
                        /// </summary>
                        private void HK_AD0194BC49CFA0CE455A5F33CDD1F51D96B9C71F__OnGuiAction()
                        {
                            // A mixed count becomes 0, which gives the save handler a definite
                            // number to multiply.
                            if (MultipleValue(@"RRT_C11R1"))
                            {
                                Set(0,
                                    @"RRT_C11R1");
                            }
                            SetChanged(true,
                                @"CONF_RECORDING_RETENTION_TIME_C11R1");
                            // As for the unit field, $buttonset is enabled whether or not a reset
                            // happened.
                            Enable(true,
                                @"$buttonset");
                        }

                #endregion
                #region C12R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__FBAAA89EF856AFC63DB04A3B351513E8EB6CAC34
                        /// <summary>
                        /// Performs the same split for C12R1, testing the seconds in Value for
                        /// zero, whole days, whole hours and then neither.
                        /// </summary>
                        private void HK_FBAAA89EF856AFC63DB04A3B351513E8EB6CAC34__OnValuesReceived()
                        {
                            // A mixed stored key makes both fields mixed. The C12R1 save handler
                            // then returns early until both fields hold definite values again.
                            if (MultipleValue(@"CONF_RECORDING_RETENTION_TIME_C12R1"))
                            {
                                SetMultipleValue(@"RRT_C12R1", @"RRT_RANGE_C12R1");
                            }
                            else
                            if (ConvertToInt32(Value) == 0)
                            {
                                // Zero keeps unit 0, so the fields show 0 hours.
                                Set(0,
                                    @"RRT_C12R1");
                                Set(0,
                                    @"RRT_RANGE_C12R1");
                            }
                            else
                            if (ConvertToInt32(Value) % 86400 == 0)
                            {
                                // For 604800 seconds, 604800 % 86400 = 0, so the count is 7 and
                                // the unit is 1 (days).
                                Set(ConvertToInt32(Value) / 86400,
                                    @"RRT_C12R1");
                                Set(1,
                                    @"RRT_RANGE_C12R1");
                            }
                            else
                            if (ConvertToInt32(Value) % 3600 == 0)
                            {
                                // For 43200 seconds, the day test leaves a remainder of 43200, but
                                // 43200 / 3600 = 12, so the fields show 12 with unit 0.
                                Set(ConvertToInt32(Value) / 3600,
                                    @"RRT_C12R1");
                                Set(0,
                                    @"RRT_RANGE_C12R1");
                            }
                            else
                            {
                                // 5400 seconds fails both tests (5400 % 3600 = 1800) and ends
                                // here. The C12R1 save writes nothing while either field remains
                                // mixed.
                                SetMultipleValue(@"RRT_C12R1", @"RRT_RANGE_C12R1");
                            }
                        }
                        #endregion
                #region C12R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__F2A15319011FEB131339B047952C0FBD3C548E48
                        /// <summary>
                        /// Saves C12R1 by multiplying the RRT_ count by the seconds of the unit
                        /// chosen in RRT_RANGE_.
                        /// </summary>
                        private void HK_F2A15319011FEB131339B047952C0FBD3C548E48__OnSave()
                        {
                            // Both fields must be definite. One mixed field is enough to skip the
                            // write and the flag.
                            if (MultipleValue(@"RRT_C12R1") || MultipleValue(@"RRT_RANGE_C12R1"))
                                return;
                            // Only units 0 and 1 lead to a write.
                            switch (ConvertToInt32(Get(@"RRT_RANGE_C12R1")))
                            {
                                case 0:
                                    // A count of 12 with unit 0 gives 12 * 3600 = 43200 seconds.
                                    Set(ConvertToInt32(Get(@"RRT_C12R1")) * 3600,
                                        @"CONF_RECORDING_RETENTION_TIME_C12R1");
                                    SetChanged(true,
                                        @"CONF_RECORDING_RETENTION_TIME_C12R1");
                                    break;
                                case 1:
                                    // A count of 7 with unit 1 gives 7 * 86400 = 604800 seconds.
                                    Set(ConvertToInt32(Get(@"RRT_C12R1")) * 86400,
                                        @"CONF_RECORDING_RETENTION_TIME_C12R1");
                                    SetChanged(true,
                                        @"CONF_RECORDING_RETENTION_TIME_C12R1");
                                    break;
                            }
                        }
                        #endregion
                #region C12R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__E0FED57ACE2C25864DDADA458E91D04742DBA9FA
                        /// <summary>
                        /// Handles an edit of the C12R1 unit field. A mixed unit is reset to hours,
                        /// the seconds key is flagged and $buttonset is enabled.
                        /// </summary>
                        private void HK_E0FED57ACE2C25864DDADA458E91D04742DBA9FA__OnGuiAction()
                        {
                            if (MultipleValue(@"RRT_RANGE_C12R1"))
                            {
                                Set(0,
                                    @"RRT_RANGE_C12R1");
                            }
                            // The flag is set on each action, not only when a reset happened.
                            SetChanged(true,
                                @"CONF_RECORDING_RETENTION_TIME_C12R1");
                            Enable(true,
                                @"$buttonset");
                        }

                #endregion
                #region C12R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__65E28C9F7881469FD61A990EB931767CA79E5F99
                        /// <summary>
                        /// Handles an edit of the C12R1 count field. A mixed count is reset to 0
                        /// before the same flag and enable steps.
                        /// </summary>
                        private void HK_65E28C9F7881469FD61A990EB931767CA79E5F99__OnGuiAction()
                        {
                            // The unit field is not touched here, so a mixed RRT_RANGE_C12R1 still
                            // blocks the save.
                            if (MultipleValue(@"RRT_C12R1"))
                            {
                                Set(0,
                                    @"RRT_C12R1");
                            }
                            SetChanged(true,
                                @"CONF_RECORDING_RETENTION_TIME_C12R1");
                            Enable(true,
                                @"$buttonset");
                        }

                #endregion
                #region C13R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__0659F8940F78F433781A008FA8366BEE9585B024
                        /// <summary>
                        /// Performs the C13R1 split of received seconds into count and unit. The
                        /// branches match the other suffixes.
                        /// </summary>
                        private void HK_0659F8940F78F433781A008FA8366BEE9585B024__OnValuesReceived()
                        {
                            // A stored key with differing values leaves both fields mixed instead
                            // of picking one value.
                            if (MultipleValue(@"CONF_RECORDING_RETENTION_TIME_C13R1"))
                            {
                                SetMultipleValue(@"RRT_C13R1", @"RRT_RANGE_C13R1");
                            }
                            else
                            if (ConvertToInt32(Value) == 0)
                            {
                                // 0 seconds gives count 0 and unit 0.
                                Set(0,
                                    @"RRT_C13R1");
                                Set(0,
                                    @"RRT_RANGE_C13R1");
                            }
                            else
                            if (ConvertToInt32(Value) % 86400 == 0)
                            {
                                // For 259200 seconds, 259200 / 86400 = 3, so the fields show 3
                                // days.
                                Set(ConvertToInt32(Value) / 86400,
                                    @"RRT_C13R1");
                                Set(1,
                                    @"RRT_RANGE_C13R1");
                            }
                            else
                            if (ConvertToInt32(Value) % 3600 == 0)
                            {
                                // For 7200 seconds, 7200 % 86400 = 7200 fails the day test and
                                // 7200 / 3600 = 2, so the fields show 2 hours.
                                Set(ConvertToInt32(Value) / 3600,
                                    @"RRT_C13R1");
                                Set(0,
                                    @"RRT_RANGE_C13R1");
                            }
                            else
                            {
                                // 1800 seconds is neither whole days nor whole hours (1800 % 3600
                                // = 1800), so both fields go mixed.
                                SetMultipleValue(@"RRT_C13R1", @"RRT_RANGE_C13R1");
                            }
                        }
                        #endregion
                #region C13R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__761F9E0C5A419A6F73EFB382CCC3221AE6F56281
                        /// <summary>
                        /// Writes the C13R1 seconds from count and unit, unless a field is mixed or
                        /// the unit is unknown.
                        /// </summary>
                        private void HK_761F9E0C5A419A6F73EFB382CCC3221AE6F56281__OnSave()
                        {
                            // Both fields are checked, so resetting only one of them in the GUI
                            // still leaves the save blocked.
                            if (MultipleValue(@"RRT_C13R1") || MultipleValue(@"RRT_RANGE_C13R1"))
                                return;
                            // The unit is converted to a number before the switch. Only the values
                            // 0 and 1 have a case.
                            switch (ConvertToInt32(Get(@"RRT_RANGE_C13R1")))
                            {
                                case 0:
                                    // The stored form can change on the next receive. A count of
                                    // 24 with unit 0 saves 86400 seconds, which then shows as 1
                                    // day, not 24 hours.
                                    Set(ConvertToInt32(Get(@"RRT_C13R1")) * 3600,
                                        @"CONF_RECORDING_RETENTION_TIME_C13R1");
                                    SetChanged(true,
                                        @"CONF_RECORDING_RETENTION_TIME_C13R1");
                                    break;
                                case 1:
                                    // A count of 3 with unit 1 gives 3 * 86400 = 259200 seconds.
                                    Set(ConvertToInt32(Get(@"RRT_C13R1")) * 86400,
                                        @"CONF_RECORDING_RETENTION_TIME_C13R1");
                                    SetChanged(true,
                                        @"CONF_RECORDING_RETENTION_TIME_C13R1");
                                    break;
                            }
                        }
                        #endregion
                #region C13R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__1A81A9B90BDE6BAF87139B9B9D5E3667216E78D4
                        /// <summary>
                        /// Handles an edit of the C13R1 unit field. It resets a mixed unit to 0,
                        /// flags the seconds key and enables $buttonset.
                        /// </summary>
                        private void HK_1A81A9B90BDE6BAF87139B9B9D5E3667216E78D4__OnGuiAction()
                        {
                            if (MultipleValue(@"RRT_RANGE_C13R1"))
                            {
                                Set(0,
                                    @"RRT_RANGE_C13R1");
                            }
                            // The seconds key is flagged here, and again by the save if it writes.
                            SetChanged(true,
                                @"CONF_RECORDING_RETENTION_TIME_C13R1");
                            Enable(true,
                                @"$buttonset");
                        }

                #endregion
                #region C13R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__5A84224DCF33AA93172C870B9269ECE5DB8864EE
                        /// <summary>
                        /// Handles an edit of the C13R1 count field. It follows the same steps but
                        /// resets the count.
                        /// </summary>
                        private void HK_5A84224DCF33AA93172C870B9269ECE5DB8864EE__OnGuiAction()
                        {
                            // The check covers the count only. A mixed unit is handled by the
                            // unit-field handler above.
                            if (MultipleValue(@"RRT_C13R1"))
                            {
                                Set(0,
                                    @"RRT_C13R1");
                            }
                            SetChanged(true,
                                @"CONF_RECORDING_RETENTION_TIME_C13R1");
                            Enable(true,
                                @"$buttonset");
                        }

                #endregion
                #region C14R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__837626F082BDDCD6AE758316E26A4A20BC621D08
                        /// <summary>
                        /// Splits the C14R1 seconds into the RRT_ count and RRT_RANGE_ unit fields,
                        /// trying zero, days and hours in that order.
                        /// </summary>
                        private void HK_837626F082BDDCD6AE758316E26A4A20BC621D08__OnValuesReceived()
                        {
                            if (MultipleValue(@"CONF_RECORDING_RETENTION_TIME_C14R1"))
                            {
                                // Both fields are set mixed together, so the save handler sees
                                // them as undecided until both are edited.
                                SetMultipleValue(@"RRT_C14R1", @"RRT_RANGE_C14R1");
                            }
                            else
                            if (ConvertToInt32(Value) == 0)
                            {
                                // Zero needs its own branch only for the unit. Without it, 0 %
                                // 86400 == 0 would show 0 days instead of 0 hours.
                                Set(0,
                                    @"RRT_C14R1");
                                Set(0,
                                    @"RRT_RANGE_C14R1");
                            }
                            else
                            if (ConvertToInt32(Value) % 86400 == 0)
                            {
                                // For 86400 seconds, the count is 1 and the unit is 1 (days).
                                Set(ConvertToInt32(Value) / 86400,
                                    @"RRT_C14R1");
                                Set(1,
                                    @"RRT_RANGE_C14R1");
                            }
                            else
                            if (ConvertToInt32(Value) % 3600 == 0)
                            {
                                // For 3600 seconds, the day test fails (remainder 3600) and 3600 /
                                // 3600 = 1, so the fields show 1 hour.
                                Set(ConvertToInt32(Value) / 3600,
                                    @"RRT_C14R1");
                                Set(0,
                                    @"RRT_RANGE_C14R1");
                            }
                            else
                            {
                                // A value such as 3601 matches no unit and ends here with both
                                // fields mixed. A save then keeps 3601 as it is.
                                SetMultipleValue(@"RRT_C14R1", @"RRT_RANGE_C14R1");
                            }
                        }
                        #endregion
                #region C14R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__26204341D7D13A306547B6CD995D513914AA4E11
                        /// <summary>
                        /// Saves C14R1 from the two fields, by the same rules as the other
                        /// suffixes.
                        /// </summary>
                        private void HK_26204341D7D13A306547B6CD995D513914AA4E11__OnSave()
                        {
                            // If either field is mixed, the handler returns before reading any
                            // field value.
                            if (MultipleValue(@"RRT_C14R1") || MultipleValue(@"RRT_RANGE_C14R1"))
                                return;
                            // Any unit other than 0 or 1 falls through the switch with nothing
                            // written.
                            switch (ConvertToInt32(Get(@"RRT_RANGE_C14R1")))
                            {
                                case 0:
                                    // A count of 1 with unit 0 gives 3600 seconds.
                                    Set(ConvertToInt32(Get(@"RRT_C14R1")) * 3600,
                                        @"CONF_RECORDING_RETENTION_TIME_C14R1");
                                    SetChanged(true,
                                        @"CONF_RECORDING_RETENTION_TIME_C14R1");
                                    break;
                                case 1:
                                    // A count of 0 with unit 1 gives 0 seconds, which the next
                                    // receive shows as 0 hours rather than 0 days.
                                    Set(ConvertToInt32(Get(@"RRT_C14R1")) * 86400,
                                        @"CONF_RECORDING_RETENTION_TIME_C14R1");
                                    SetChanged(true,
                                        @"CONF_RECORDING_RETENTION_TIME_C14R1");
                                    break;
                            }
                        }
                        #endregion
                #region C14R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__14EC50EB2581F5EEA7DCAA80673A19C129EAE5AD
                        /// <summary>
                        /// Handles an edit of the C14R1 unit field. It resets the unit if mixed,
                        /// flags the seconds key and enables $buttonset.
                        /// </summary>
                        private void HK_14EC50EB2581F5EEA7DCAA80673A19C129EAE5AD__OnGuiAction()
                        {
                            if (MultipleValue(@"RRT_RANGE_C14R1"))
                            {
                                Set(0,
                                    @"RRT_RANGE_C14R1");
                            }
                            // The flag does not depend on whether the reset happened.
                            SetChanged(true,
                                @"CONF_RECORDING_RETENTION_TIME_C14R1");
                            Enable(true,
                                @"$buttonset");
                        }

                #endregion
                #region C14R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__DEE27C6367B21EF3B431C965062D1AA40CE4BFAB
                        /// <summary>
                        /// Handles an edit of the C14R1 count field. It resets the count if mixed
                        /// and then takes the same two steps.
                        /// </summary>
                        private void HK_DEE27C6367B21EF3B431C965062D1AA40CE4BFAB__OnGuiAction()
                        {
                            if (MultipleValue(@"RRT_C14R1"))
                            {
                                Set(0,
                                    @"RRT_C14R1");
                            }
                            // This flags the same key as the unit handler, since both fields feed
                            // one stored value.
                            SetChanged(true,
                                @"CONF_RECORDING_RETENTION_TIME_C14R1");
                            Enable(true,
                                @"$buttonset");
                        }

                #endregion
                #region C15R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__5D3CBBECB500E3845D9F4ABFA56C378F599DB6A3
                        /// <summary>
                        /// Splits the received C15R1 seconds into a count and a unit, choosing days
                        /// over hours when both divide evenly.
                        /// </summary>
                        private void HK_5D3CBBECB500E3845D9F4ABFA56C378F599DB6A3__OnValuesReceived()
                        {
                            // A mixed stored key gives mixed fields, and Value is not read.
                            if (MultipleValue(@"CONF_RECORDING_RETENTION_TIME_C15R1"))
                            {
                                SetMultipleValue(@"RRT_C15R1", @"RRT_RANGE_C15R1");
                            }
                            else
                            if (ConvertToInt32(Value) == 0)
                            {
                                // The zero branch sets unit 0 (hours) explicitly.
                                Set(0,
                                    @"RRT_C15R1");
                                Set(0,
                                    @"RRT_RANGE_C15R1");
                            }
                            else
                            if (ConvertToInt32(Value) % 86400 == 0)
                            {
                                // For 1209600 seconds, the count is 14 and the unit is 1.
                                Set(ConvertToInt32(Value) / 86400,
                                    @"RRT_C15R1");
                                Set(1,
                                    @"RRT_RANGE_C15R1");
                            }
                            else
                            if (ConvertToInt32(Value) % 3600 == 0)
                            {
                                // For 10800 seconds, the day test leaves 10800 and 10800 / 3600 =
                                // 3, so the fields show 3 hours.
                                Set(ConvertToInt32(Value) / 3600,
                                    @"RRT_C15R1");
                                Set(0,
                                    @"RRT_RANGE_C15R1");
                            }
                            else
                            {
                                // Seconds fitting neither unit give mixed fields, and the C15R1
                                // save then leaves the stored value alone.
                                SetMultipleValue(@"RRT_C15R1", @"RRT_RANGE_C15R1");
                            }
                        }
                        #endregion
                #region C15R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__D504EA633CAA86095828815A92034CE937945B0E
                        /// <summary>
                        /// Writes C15R1 seconds as the count times 3600 or 86400, depending on the
                        /// unit.
                        /// </summary>
                        private void HK_D504EA633CAA86095828815A92034CE937945B0E__OnSave()
                        {
                            // A mixed field on either side stops the save early.
                            if (MultipleValue(@"RRT_C15R1") || MultipleValue(@"RRT_RANGE_C15R1"))
                                return;
                            switch (ConvertToInt32(Get(@"RRT_RANGE_C15R1")))
                            {
                                case 0:
                                    // A count of 3 with unit 0 gives 10800 seconds.
                                    Set(ConvertToInt32(Get(@"RRT_C15R1")) * 3600,
                                        @"CONF_RECORDING_RETENTION_TIME_C15R1");
                                    SetChanged(true,
                                        @"CONF_RECORDING_RETENTION_TIME_C15R1");
                                    break;
                                case 1:
                                    // A count of 14 with unit 1 gives 1209600 seconds.
                                    Set(ConvertToInt32(Get(@"RRT_C15R1")) * 86400,
                                        @"CONF_RECORDING_RETENTION_TIME_C15R1");
                                    SetChanged(true,
                                        @"CONF_RECORDING_RETENTION_TIME_C15R1");
                                    break;
                            }
                        }
                        #endregion
                #region C15R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__7CDFBD223818364E046F2A6A56F4D472F3029705
                        /// <summary>
                        /// Handles an edit of the C15R1 unit field. A mixed unit becomes 0, the key
                        /// is flagged and $buttonset is enabled.
                        /// </summary>
                        private void HK_7CDFBD223818364E046F2A6A56F4D472F3029705__OnGuiAction()
                        {
                            if (MultipleValue(@"RRT_RANGE_C15R1"))
                            {
                                Set(0,
                                    @"RRT_RANGE_C15R1");
                            }
                            // The key is flagged on each action, independent of the reset above.
                            SetChanged(true,
                                @"CONF_RECORDING_RETENTION_TIME_C15R1");
                            Enable(true,
                                @"$buttonset");
                        }

                #endregion
                #region C15R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__AB2932B45E66E071454B6EAF370C46DD76C88FA8
                        /// <summary>
                        /// Handles an edit of the C15R1 count field. A mixed count becomes 0 before
                        /// the same flag and enable steps.
                        /// </summary>
                        private void HK_AB2932B45E66E071454B6EAF370C46DD76C88FA8__OnGuiAction()
                        {
                            if (MultipleValue(@"RRT_C15R1"))
                            {
                                Set(0,
                                    @"RRT_C15R1");
                            }
                            SetChanged(true,
                                @"CONF_RECORDING_RETENTION_TIME_C15R1");
                            Enable(true,
                                @"$buttonset");
                        }

                #endregion
                #region C16R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__C167333E55107E8BD186B4D5640606CD5E96108A
                        /// <summary>
                        /// Splits the C16R1 seconds from Value into the RRT_ count and RRT_RANGE_
                        /// unit fields.
                        /// </summary>
                        private void HK_C167333E55107E8BD186B4D5640606CD5E96108A__OnValuesReceived()
                        {
                            if (MultipleValue(@"CONF_RECORDING_RETENTION_TIME_C16R1"))
                            {
                                // Differing stored values leave both fields mixed.
                                SetMultipleValue(@"RRT_C16R1", @"RRT_RANGE_C16R1");
                            }
                            else
                            if (ConvertToInt32(Value) == 0)
                            {
                                // 0 seconds shows count 0 with unit 0.
                                Set(0,
                                    @"RRT_C16R1");
                                Set(0,
                                    @"RRT_RANGE_C16R1");
                            }
                            else
                            if (ConvertToInt32(Value) % 86400 == 0)
                            {
                                // For 432000 seconds, 432000 / 86400 = 5, so the fields show 5
                                // days.
                                Set(ConvertToInt32(Value) / 86400,
                                    @"RRT_C16R1");
                                Set(1,
                                    @"RRT_RANGE_C16R1");
                            }
                            else
                            if (ConvertToInt32(Value) % 3600 == 0)
                            {
                                // For 36000 seconds, 36000 % 86400 = 36000 fails the day test and
                                // 36000 / 3600 = 10, so the fields show 10 hours.
                                Set(ConvertToInt32(Value) / 3600,
                                    @"RRT_C16R1");
                                Set(0,
                                    @"RRT_RANGE_C16R1");
                            }
                            else
                            {
                                // Neither unit fits, so both fields are mixed and the save keeps
                                // the stored seconds.
                                SetMultipleValue(@"RRT_C16R1", @"RRT_RANGE_C16R1");
                            }
                        }
                        #endregion
                #region C16R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__C64B36C43D3C343B3649A48244F4DAB977766C9F
                        /// <summary>
                        /// Saves C16R1 from count and unit, skipping the write when either field is
                        /// mixed or the unit is not 0 or 1.
                        /// </summary>
                        private void HK_C64B36C43D3C343B3649A48244F4DAB977766C9F__OnSave()
                        {
                            // The write and the changed flag are both skipped on this early
                            // return.
                            if (MultipleValue(@"RRT_C16R1") || MultipleValue(@"RRT_RANGE_C16R1"))
                                return;
                            switch (ConvertToInt32(Get(@"RRT_RANGE_C16R1")))
                            {
                                case 0:
                                    // A count of 10 with unit 0 gives 36000 seconds.
                                    Set(ConvertToInt32(Get(@"RRT_C16R1")) * 3600,
                                        @"CONF_RECORDING_RETENTION_TIME_C16R1");
                                    SetChanged(true,
                                        @"CONF_RECORDING_RETENTION_TIME_C16R1");
                                    break;
                                case 1:
                                    // A count of 5 with unit 1 gives 432000 seconds.
                                    Set(ConvertToInt32(Get(@"RRT_C16R1")) * 86400,
                                        @"CONF_RECORDING_RETENTION_TIME_C16R1");
                                    SetChanged(true,
                                        @"CONF_RECORDING_RETENTION_TIME_C16R1");
                                    break;
                            }
                        }
                        #endregion
                #region C16R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__C7C4D49069033D6C7CA98A56824233712D27EA1C
                        /// <summary>
                        /// Handles an edit of the C16R1 unit field. It resets a mixed unit to
                        /// hours, flags the key and enables $buttonset.
                        /// </summary>
                        private void HK_C7C4D49069033D6C7CA98A56824233712D27EA1C__OnGuiAction()
                        {
                            if (MultipleValue(@"RRT_RANGE_C16R1"))
                            {
                                Set(0,
                                    @"RRT_RANGE_C16R1");
                            }
                            // The flag is raised whatever the field holds after the reset check.
                            SetChanged(true,
                                @"CONF_RECORDING_RETENTION_TIME_C16R1");
                            Enable(true,
                                @"$buttonset");
                        }

                #endregion
                #region C16R1_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__F124C2FD96283512E5630CDE3BFD8D09E71C150C
                        /// <summary>
                        /// Handles an edit of the C16R1 count field. It resets a mixed count to 0,
                        /// flags the key and enables $buttonset.
                        /// </summary>
                        private void HK_F124C2FD96283512E5630CDE3BFD8D09E71C150C__OnGuiAction()
                        {
                            if (MultipleValue(@"RRT_C16R1"))
                            {
                                Set(0,
                                    @"RRT_C16R1");
                            }
                            SetChanged(true,
                                @"CONF_RECORDING_RETENTION_TIME_C16R1");
                            Enable(true,
                                @"$buttonset");
                        }

                #endregion
                #region C1R2_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__1D95605785193C30AB9388EAD02D12E1FD1111A2
                        /// <summary>
                        /// Splits the C1R2 seconds into count and unit, by the same zero, day and
                        /// hour order as the C1xR1 suffixes.
                        /// </summary>
                        private void HK_1D95605785193C30AB9388EAD02D12E1FD1111A2__OnValuesReceived()
                        {
                            if (MultipleValue(@"CONF_RECORDING_RETENTION_TIME_C1R2"))
                            {
                                // A mixed stored key makes both C1R2 fields mixed.
                                SetMultipleValue(@"RRT_C1R2", @"RRT_RANGE_C1R2");
                            }
                            else
                            if (ConvertToInt32(Value) == 0)
                            {
                                Set(0,
                                    @"RRT_C1R2");
                                Set(0,
                                    @"RRT_RANGE_C1R2");
                            }
                            else
                            if (ConvertToInt32(Value) % 86400 == 0)
                            {
                                // For 2592000 seconds, 2592000 / 86400 = 30, so the fields show 30
                                // days.
                                Set(ConvertToInt32(Value) / 86400,
                                    @"RRT_C1R2");
                                Set(1,
                                    @"RRT_RANGE_C1R2");
                            }
                            else
                            if (ConvertToInt32(Value) % 3600 == 0)
                            {
                                // For 21600 seconds, the day test leaves 21600 and 21600 / 3600 =
                                // 6, so the fields show 6 hours.
                                Set(ConvertToInt32(Value) / 3600,
                                    @"RRT_C1R2");
                                Set(0,
                                    @"RRT_RANGE_C1R2");
                            }
                            else
                            {
                                // Values such as 900 match no unit, so both fields go mixed and
                                // the stored seconds survive a save.
                                SetMultipleValue(@"RRT_C1R2", @"RRT_RANGE_C1R2");
                            }
                        }
                        #endregion
                #region C1R2_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__20AFB17C6ED1D9879A97EA1AFDCD2ACA3920B4B4
                        /// <summary>
                        /// Writes the C1R2 seconds back from the two fields, the inverse of the
                        /// received-values handler above.
                        /// </summary>
                        private void HK_20AFB17C6ED1D9879A97EA1AFDCD2ACA3920B4B4__OnSave()
                        {
                            // Either field being mixed leaves the stored key unwritten and
                            // unflagged.
                            if (MultipleValue(@"RRT_C1R2") || MultipleValue(@"RRT_RANGE_C1R2"))
                                return;
                            // Only unit values 0 and 1 produce a write.
                            switch (ConvertToInt32(Get(@"RRT_RANGE_C1R2")))
                            {
                                case 0:
                                    // A count of 6 with unit 0 gives 21600 seconds.
                                    Set(ConvertToInt32(Get(@"RRT_C1R2")) * 3600,
                                        @"CONF_RECORDING_RETENTION_TIME_C1R2");
                                    SetChanged(true,
                                        @"CONF_RECORDING_RETENTION_TIME_C1R2");
                                    break;
                                case 1:
                                    // A count of 30 with unit 1 gives 2592000 seconds.
                                    Set(ConvertToInt32(Get(@"RRT_C1R2")) * 86400,
                                        @"CONF_RECORDING_RETENTION_TIME_C1R2");
                                    // The key is flagged right after its new seconds are set.
                                    SetChanged(true,
                                        @"CONF_RECORDING_RETENTION_TIME_C1R2");
                                    break;
                            }
                        }
                        #endregion
                #region C1R2_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__DC9247BCA1CF429B01712AC09CCB6DC034F06BF7
                        /// <summary>
                        /// Handles an edit of the C1R2 unit field. It resets a mixed unit to 0,
                        /// flags the seconds key and enables $buttonset.
                        /// </summary>
                        private void HK_DC9247BCA1CF429B01712AC09CCB6DC034F06BF7__OnGuiAction()
                        {
                            if (MultipleValue(@"RRT_RANGE_C1R2"))
                            {
                                Set(0,
                                    @"RRT_RANGE_C1R2");
                            }
                            // The flag is set on each action, so the key counts as changed even if
                            // the user restores its old value.
                            SetChanged(true,
                                @"CONF_RECORDING_RETENTION_TIME_C1R2");
                            Enable(true,
                                @"$buttonset");
                        }

                #endregion
                #region C1R2_Config_Recording_Recording_Retention_Time_in_Record_Mode__CONF_RECORDING_RETENTION_TIME__DA6DF028167DB36AC797E7279F844851264C3474
                        /// <summary>
                        /// Handles an edit of the C1R2 count field. It resets a mixed count to 0,
                        /// giving the save a definite number.
                        /// </summary>
                        private void HK_DA6DF028167DB36AC797E7279F844851264C3474__OnGuiAction()
                        {
                            if (MultipleValue(@"RRT_C1R2"))
                            {
                                Set(0,
                                    @"RRT_C1R2");
                            }
                            SetChanged(true,
                                @"CONF_RECORDING_RETENTION_TIME_C1R2");
                            // $buttonset is enabled here as in every edit handler of this file.
                            Enable(true,
                                @"$buttonset");
                        }

                #endregion

    }
}

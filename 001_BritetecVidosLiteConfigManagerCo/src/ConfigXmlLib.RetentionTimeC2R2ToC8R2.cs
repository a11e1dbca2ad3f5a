/*
 * Converts the retention-time settings for channels C2R2 through C8R2 between one stored count of
 * seconds and a pair of fields: a number, and a unit code where 0 means hours and 1 means days.
 * Each channel has four callbacks that share those three names. OnValuesReceived splits the stored
 * seconds into a number and a unit, and OnSave multiplies them back into seconds. Two OnGuiAction
 * handlers each clear a leftover mixed state in one field, flag the stored setting as changed and
 * enable "$buttonset". The seven channels repeat the same logic and differ only in the name
 * suffix, so a change to one channel should be mirrored in all of them.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{

    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        // $callback------------------------------------------------------------

        private void HK_BFE4B7056D2B8C523CC05D569DB5279B10E2F9E1__OnValuesReceived()
        {
            // If the received setting is already in the mixed state, no single number can be split
            // out of it. Both derived fields are therefore marked mixed as well, and OnSave will
            // later leave the setting untouched.
            if (MultipleValue(names: @"CONF_RECORDING_RETENTION_TIME_C2R2"))
            {
                SetMultipleValue(@"RRT_C2R2", @"RRT_RANGE_C2R2");
            }
            else
            {
                // Zero is tested before the day check because 0 % 86400 is also 0. Without this
                // branch, zero would be shown as 0 days; here it becomes 0 with unit 0 (hours).
                if ((ConvertToInt32(objectToConvert: Value) == 0))
                {
                    Set(0, @"RRT_C2R2");
                    Set(0, @"RRT_RANGE_C2R2");
                }
                else
                {
                    // Days are tried before hours because every whole-day value is also a whole
                    // number of hours. For example, 172800 gives 2 with unit 1, whereas testing
                    // hours first would show it as 48 hours.
                    if (((ConvertToInt32(objectToConvert: Value) % 86400) == 0))
                    {
                        // The integer division is exact because the remainder was just checked to
                        // be zero.
                        Set((ConvertToInt32(objectToConvert: Value) / 86400), @"RRT_C2R2");
                        Set(1, @"RRT_RANGE_C2R2");
                    }
                    else
                    {
                        // Only values that are not whole days reach this test. For example, 7200
                        // becomes 2 with unit 0, while 5400 fails the test and falls through to
                        // the mixed branch below.
                        if (((ConvertToInt32(objectToConvert: Value) % 3600) == 0))
                        {
                            Set((ConvertToInt32(objectToConvert: Value) / 3600), @"RRT_C2R2");
                            Set(0, @"RRT_RANGE_C2R2");
                        }
                        else
                        {
                            // A value that is neither whole days nor whole hours fits neither unit,
                            // so both fields are put into the mixed state and OnSave keeps it.
                            SetMultipleValue(@"RRT_C2R2", @"RRT_RANGE_C2R2");
                        }
                    }
                }
            }
        }

        // $callback------------------------------------------------------------

        private void HK_D89A8577632E7EFF0B915B15957E3A5045AE222F__OnSave()
        {
            // The condition is true when either field is still mixed, and the empty branch then
            // writes nothing, so the stored setting keeps its earlier value. The product is
            // computed only when both fields hold definite values.
            if (((!(MultipleValue(names: @"RRT_C2R2") || MultipleValue(names: @"RRT_RANGE_C2R2"))) == false))
            {
            }
            else
            {

                // Only unit codes 0 and 1 are handled. Any other unit value matches no case, so
                // nothing is written and the changed flag is not set here.
                switch (ConvertToInt32(objectToConvert: Get(@"RRT_RANGE_C2R2")))
                {
                    case 0:
                        {

                            // Converts hours back to seconds; for example, 2 with unit 0 becomes
                            // 7200. The int product fits only while the number is at most 596523.
                            Set((ConvertToInt32(objectToConvert: Get(@"RRT_C2R2")) * 3600), @"CONF_RECORDING_RETENTION_TIME_C2R2");
                            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C2R2");
                            break;
                        }
                    case 1:
                        {

                            // Converts days back to seconds; for example, 3 with unit 1 becomes
                            // 259200. The int product fits only while the number is at most 24855.
                            Set((ConvertToInt32(objectToConvert: Get(@"RRT_C2R2")) * 86400), @"CONF_RECORDING_RETENTION_TIME_C2R2");
                            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C2R2");
                            break;
                        }
                }
            }
        }

        // $callback------------------------------------------------------------

        private void HK_9A9AA736ED688B6820AF057B20DAA4F104AAB350__OnGuiAction()
        {
            // A unit field that is still mixed is forced to 0 (hours), so that a later OnSave,
            // which skips while either field is mixed, can combine it with the number. A number
            // field that is itself still mixed is not touched by this handler.
            if (MultipleValue(names: @"RRT_RANGE_C2R2"))
            {
                Set(0, @"RRT_RANGE_C2R2");
            }
            // The setting is flagged changed even when OnSave will later write nothing, for
            // example while the number field is still mixed.
            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C2R2");
            // Enables the control set named "$buttonset" after the edit; no callback in this file
            // disables it again.
            Enable(true, @"$buttonset");
        }

        // $callback------------------------------------------------------------

        private void HK_52BBFABE517269301D4E0BDAFC631E394A680976__OnGuiAction()
        {
            // This is the counterpart of the handler above, for the number field. A mixed number
            // is reset to 0, so unless it is set again before OnSave, a definite unit saves the
            // setting as 0 seconds.
            if (MultipleValue(names: @"RRT_C2R2"))
            {
                Set(0, @"RRT_C2R2");
            }
            // It uses the same change flag and button enabling as the unit handler, so editing
            // either field on its own marks the setting changed.
            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C2R2");
            Enable(true, @"$buttonset");
        }

        // $callback------------------------------------------------------------

        private void HK_0ED53C532ACBE4FBE2D6B01AA51F24B7E83DF79E__OnValuesReceived()
        {
            // Applies the same split as channel C2R2 to the C3R2 setting and its RRT_C3R2 and
            // RRT_RANGE_C3R2 fields; a mixed setting makes both fields mixed.
            if (MultipleValue(names: @"CONF_RECORDING_RETENTION_TIME_C3R2"))
            {
                SetMultipleValue(@"RRT_C3R2", @"RRT_RANGE_C3R2");
            }
            else
            {
                // The zero case comes first, as for C2R2, so 0 seconds is shown as 0 with unit 0
                // rather than 0 days.
                if ((ConvertToInt32(objectToConvert: Value) == 0))
                {
                    Set(0, @"RRT_C3R2");
                    Set(0, @"RRT_RANGE_C3R2");
                }
                else
                {
                    // For example, 604800 seconds passes this test and is shown as 7 with unit 1.
                    if (((ConvertToInt32(objectToConvert: Value) % 86400) == 0))
                    {
                        Set((ConvertToInt32(objectToConvert: Value) / 86400), @"RRT_C3R2");
                        Set(1, @"RRT_RANGE_C3R2");
                    }
                    else
                    {
                        // For example, 3600 becomes 1 with unit 0, while 90 is neither whole days
                        // nor whole hours and goes to the mixed branch.
                        if (((ConvertToInt32(objectToConvert: Value) % 3600) == 0))
                        {
                            Set((ConvertToInt32(objectToConvert: Value) / 3600), @"RRT_C3R2");
                            Set(0, @"RRT_RANGE_C3R2");
                        }
                        else
                        {
                            // While these fields stay mixed, the C3R2 OnSave below writes nothing
                            // until a GUI action clears the mixed state.
                            SetMultipleValue(@"RRT_C3R2", @"RRT_RANGE_C3R2");
                        }
                    }
                }
            }
        }

        // $callback------------------------------------------------------------

        private void HK_F4D229E04A73DF2077EA9B810581E2D35ADC2DF6__OnSave()
        {
            // Writes the C3R2 setting only when neither of its two fields is mixed; otherwise the
            // empty branch keeps the stored seconds.
            if (((!(MultipleValue(names: @"RRT_C3R2") || MultipleValue(names: @"RRT_RANGE_C3R2"))) == false))
            {
            }
            else
            {

                // Unit 0 multiplies by 3600 and unit 1 by 86400; any other code leaves the setting
                // and its changed flag as they were.
                switch (ConvertToInt32(objectToConvert: Get(@"RRT_RANGE_C3R2")))
                {
                    case 0:
                        {

                            // For example, 12 with unit 0 becomes 43200 seconds.
                            Set((ConvertToInt32(objectToConvert: Get(@"RRT_C3R2")) * 3600), @"CONF_RECORDING_RETENTION_TIME_C3R2");
                            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C3R2");
                            break;
                        }
                    case 1:
                        {

                            // For example, 30 with unit 1 becomes 2592000 seconds, well inside the
                            // int range, which allows up to 24855 days.
                            Set((ConvertToInt32(objectToConvert: Get(@"RRT_C3R2")) * 86400), @"CONF_RECORDING_RETENTION_TIME_C3R2");
                            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C3R2");
                            break;
                        }
                }
            }
        }

        // $callback------------------------------------------------------------

        private void HK_C80D995B4650BFBC9B54AD6C08326F9927FF57F9__OnGuiAction()
        {
            // Forces a mixed C3R2 unit to hours so that the next save for C3R2 is not skipped
            // because of this field.
            if (MultipleValue(names: @"RRT_RANGE_C3R2"))
            {
                Set(0, @"RRT_RANGE_C3R2");
            }
            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C3R2");
            Enable(true, @"$buttonset");
        }

        // $callback------------------------------------------------------------

        private void HK_1F466BC3F78188584FE2D7539A04F6C85935D519__OnGuiAction()
        {
            // Resets a mixed C3R2 number to 0. A definite unit then yields 0 seconds on save,
            // whichever unit it is.
            if (MultipleValue(names: @"RRT_C3R2"))
            {
                Set(0, @"RRT_C3R2");
            }
            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C3R2");
            Enable(true, @"$buttonset");
        }

        // $callback------------------------------------------------------------

        private void HK_1C97E31AC95EFB764090C20381DE3356BA4D17F7__OnValuesReceived()
        {
            // Channel C4R2 follows the same pattern: a mixed setting propagates the mixed state to
            // RRT_C4R2 and RRT_RANGE_C4R2.
            if (MultipleValue(names: @"CONF_RECORDING_RETENTION_TIME_C4R2"))
            {
                SetMultipleValue(@"RRT_C4R2", @"RRT_RANGE_C4R2");
            }
            else
            {
                // Zero maps to 0 hours; the branch order matters because zero would otherwise also
                // pass the whole-day test.
                if ((ConvertToInt32(objectToConvert: Value) == 0))
                {
                    Set(0, @"RRT_C4R2");
                    Set(0, @"RRT_RANGE_C4R2");
                }
                else
                {
                    // For example, exactly 86400 seconds becomes 1 with unit 1 rather than 24
                    // hours.
                    if (((ConvertToInt32(objectToConvert: Value) % 86400) == 0))
                    {
                        Set((ConvertToInt32(objectToConvert: Value) / 86400), @"RRT_C4R2");
                        Set(1, @"RRT_RANGE_C4R2");
                    }
                    else
                    {
                        // For example, 10800 is not a whole day but is 3 whole hours, so it is
                        // shown as 3 with unit 0.
                        if (((ConvertToInt32(objectToConvert: Value) % 3600) == 0))
                        {
                            Set((ConvertToInt32(objectToConvert: Value) / 3600), @"RRT_C4R2");
                            Set(0, @"RRT_RANGE_C4R2");
                        }
                        else
                        {
                            // A value such as 4000 seconds cannot be shown as a number and a unit,
                            // so both C4R2 fields become mixed.
                            SetMultipleValue(@"RRT_C4R2", @"RRT_RANGE_C4R2");
                        }
                    }
                }
            }
        }

        // $callback------------------------------------------------------------

        private void HK_C944EB042BAD6001A7B4DE1D461D35142BEF55F1__OnSave()
        {
            // The save for C4R2 is skipped while either field is mixed, which keeps a value that
            // does not fit as the number and unit pair intact.
            if (((!(MultipleValue(names: @"RRT_C4R2") || MultipleValue(names: @"RRT_RANGE_C4R2"))) == false))
            {
            }
            else
            {

                // The unit code selects the multiplier; values outside 0 and 1 produce no write.
                switch (ConvertToInt32(objectToConvert: Get(@"RRT_RANGE_C4R2")))
                {
                    case 0:
                        {

                            // For example, 5 with unit 0 becomes 18000 seconds, the inverse of the
                            // split in OnValuesReceived.
                            Set((ConvertToInt32(objectToConvert: Get(@"RRT_C4R2")) * 3600), @"CONF_RECORDING_RETENTION_TIME_C4R2");
                            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C4R2");
                            break;
                        }
                    case 1:
                        {

                            // For example, 14 with unit 1 becomes 1209600 seconds.
                            Set((ConvertToInt32(objectToConvert: Get(@"RRT_C4R2")) * 86400), @"CONF_RECORDING_RETENTION_TIME_C4R2");
                            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C4R2");
                            break;
                        }
                }
            }
        }

        // $callback------------------------------------------------------------

        private void HK_D66C5BC04A039FBA25D7D87E6C6CFCA4F3097480__OnGuiAction()
        {
            // Clears only a mixed C4R2 unit, by setting it to hours; the number field keeps
            // whatever state it has.
            if (MultipleValue(names: @"RRT_RANGE_C4R2"))
            {
                Set(0, @"RRT_RANGE_C4R2");
            }
            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C4R2");
            Enable(true, @"$buttonset");
        }

        // $callback------------------------------------------------------------

        private void HK_89CBAF5D34B66446CB3CDA5E8ECA636CBDDD5EB9__OnGuiAction()
        {
            // Clears only a mixed C4R2 number, by setting it to 0; both handlers then flag the
            // setting changed and enable "$buttonset".
            if (MultipleValue(names: @"RRT_C4R2"))
            {
                Set(0, @"RRT_C4R2");
            }
            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C4R2");
            Enable(true, @"$buttonset");
        }

        // $callback------------------------------------------------------------

        private void HK_DFE0B68717EECB279FDA0C323C0F59C43B3C79BC__OnValuesReceived()
        {
            // The C5R2 split begins with the same mixed check on the stored setting.
            if (MultipleValue(names: @"CONF_RECORDING_RETENTION_TIME_C5R2"))
            {
                SetMultipleValue(@"RRT_C5R2", @"RRT_RANGE_C5R2");
            }
            else
            {
                // A stored 0 is shown as 0 with unit 0.
                if ((ConvertToInt32(objectToConvert: Value) == 0))
                {
                    Set(0, @"RRT_C5R2");
                    Set(0, @"RRT_RANGE_C5R2");
                }
                else
                {
                    // For example, 259200 is exactly 3 days, so it is shown as 3 with unit 1.
                    if (((ConvertToInt32(objectToConvert: Value) % 86400) == 0))
                    {
                        Set((ConvertToInt32(objectToConvert: Value) / 86400), @"RRT_C5R2");
                        Set(1, @"RRT_RANGE_C5R2");
                    }
                    else
                    {
                        // For example, 21600 is 6 hours but not a whole day, so it is shown as 6
                        // with unit 0.
                        if (((ConvertToInt32(objectToConvert: Value) % 3600) == 0))
                        {
                            Set((ConvertToInt32(objectToConvert: Value) / 3600), @"RRT_C5R2");
                            Set(0, @"RRT_RANGE_C5R2");
                        }
                        else
                        {
                            // Any remainder below a whole hour, as in 3601, leaves both C5R2
                            // fields mixed.
                            SetMultipleValue(@"RRT_C5R2", @"RRT_RANGE_C5R2");
                        }
                    }
                }
            }
        }

        // $callback------------------------------------------------------------

        private void HK_061078EF357D97F8672DAAE4F45665AB4942442C__OnSave()
        {
            // This skip keeps the stored C5R2 seconds unchanged while either field is mixed.
            if (((!(MultipleValue(names: @"RRT_C5R2") || MultipleValue(names: @"RRT_RANGE_C5R2"))) == false))
            {
            }
            else
            {

                switch (ConvertToInt32(objectToConvert: Get(@"RRT_RANGE_C5R2")))
                {
                    case 0:
                        {

                            // For example, 1 with unit 0 becomes 3600 seconds.
                            Set((ConvertToInt32(objectToConvert: Get(@"RRT_C5R2")) * 3600), @"CONF_RECORDING_RETENTION_TIME_C5R2");
                            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C5R2");
                            break;
                        }
                    case 1:
                        {

                            // For example, 7 with unit 1 becomes 604800 seconds; a number above
                            // 24855 would not fit in an int.
                            Set((ConvertToInt32(objectToConvert: Get(@"RRT_C5R2")) * 86400), @"CONF_RECORDING_RETENTION_TIME_C5R2");
                            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C5R2");
                            break;
                        }
                }
            }
        }

        // $callback------------------------------------------------------------

        private void HK_2742C8DEA4F3EABBE1B831AB8AB22B5ABE701ECE__OnGuiAction()
        {
            // A mixed C5R2 unit becomes hours, so a save can proceed once the number is definite.
            if (MultipleValue(names: @"RRT_RANGE_C5R2"))
            {
                Set(0, @"RRT_RANGE_C5R2");
            }
            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C5R2");
            Enable(true, @"$buttonset");
        }

        // $callback------------------------------------------------------------

        private void HK_EA7358408AA9BF364BC24CBBB15AE5162F23CFEC__OnGuiAction()
        {
            // A mixed C5R2 number becomes 0; the change flag and "$buttonset" are set whether or
            // not it was mixed.
            if (MultipleValue(names: @"RRT_C5R2"))
            {
                Set(0, @"RRT_C5R2");
            }
            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C5R2");
            Enable(true, @"$buttonset");
        }

        // $callback------------------------------------------------------------

        private void HK_847C690E46844AC4D59B55B74A48057AFEB300F9__OnValuesReceived()
        {
            // C6R2 is handled in the same way: a mixed setting marks RRT_C6R2 and RRT_RANGE_C6R2
            // mixed.
            if (MultipleValue(names: @"CONF_RECORDING_RETENTION_TIME_C6R2"))
            {
                SetMultipleValue(@"RRT_C6R2", @"RRT_RANGE_C6R2");
            }
            else
            {
                // Zero seconds maps to 0 with unit 0, decided before the day test.
                if ((ConvertToInt32(objectToConvert: Value) == 0))
                {
                    Set(0, @"RRT_C6R2");
                    Set(0, @"RRT_RANGE_C6R2");
                }
                else
                {
                    // For example, 2592000 is 30 whole days, so it is shown as 30 with unit 1.
                    if (((ConvertToInt32(objectToConvert: Value) % 86400) == 0))
                    {
                        Set((ConvertToInt32(objectToConvert: Value) / 86400), @"RRT_C6R2");
                        Set(1, @"RRT_RANGE_C6R2");
                    }
                    else
                    {
                        // For example, 82800 is 23 hours, which is not a whole day, so it is shown
                        // as 23 with unit 0.
                        if (((ConvertToInt32(objectToConvert: Value) % 3600) == 0))
                        {
                            Set((ConvertToInt32(objectToConvert: Value) / 3600), @"RRT_C6R2");
                            Set(0, @"RRT_RANGE_C6R2");
                        }
                        else
                        {
                            // For example, 1800 seconds (half an hour) fits neither unit, so both
                            // fields are mixed.
                            SetMultipleValue(@"RRT_C6R2", @"RRT_RANGE_C6R2");
                        }
                    }
                }
            }
        }

        // $callback------------------------------------------------------------

        private void HK_FAC13AC4A4975FA5B2A3450D17D2A69819B7E241__OnSave()
        {
            // The save for C6R2 proceeds only when both of its fields are definite.
            if (((!(MultipleValue(names: @"RRT_C6R2") || MultipleValue(names: @"RRT_RANGE_C6R2"))) == false))
            {
            }
            else
            {

                // Only the unit codes 0 and 1 lead to a write.
                switch (ConvertToInt32(objectToConvert: Get(@"RRT_RANGE_C6R2")))
                {
                    case 0:
                        {

                            // For example, 48 with unit 0 becomes 172800 seconds. On the next
                            // OnValuesReceived this is shown as 2 days, because days are tested
                            // first.
                            Set((ConvertToInt32(objectToConvert: Get(@"RRT_C6R2")) * 3600), @"CONF_RECORDING_RETENTION_TIME_C6R2");
                            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C6R2");
                            break;
                        }
                    case 1:
                        {

                            // For example, 2 with unit 1 also becomes 172800 seconds, so two
                            // different field pairs can store the same seconds.
                            Set((ConvertToInt32(objectToConvert: Get(@"RRT_C6R2")) * 86400), @"CONF_RECORDING_RETENTION_TIME_C6R2");
                            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C6R2");
                            break;
                        }
                }
            }
        }

        // $callback------------------------------------------------------------

        private void HK_74FC29F78409F276B6648CEAFC6B21149F1E4EBD__OnGuiAction()
        {
            // Resets a mixed C6R2 unit to hours before the change flag is set.
            if (MultipleValue(names: @"RRT_RANGE_C6R2"))
            {
                Set(0, @"RRT_RANGE_C6R2");
            }
            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C6R2");
            Enable(true, @"$buttonset");
        }

        // $callback------------------------------------------------------------

        private void HK_450F6D913ACC83F1BC10EBB2AF6B88D33C8F4FC8__OnGuiAction()
        {
            // Resets a mixed C6R2 number to 0 before the change flag is set.
            if (MultipleValue(names: @"RRT_C6R2"))
            {
                Set(0, @"RRT_C6R2");
            }
            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C6R2");
            Enable(true, @"$buttonset");
        }

        // $callback------------------------------------------------------------

        private void HK_A8ECE7DEE9E442E460DDF6AAE86334A8D2FAF350__OnValuesReceived()
        {
            // For C7R2, a mixed setting again propagates the mixed state to both of its fields.
            if (MultipleValue(names: @"CONF_RECORDING_RETENTION_TIME_C7R2"))
            {
                SetMultipleValue(@"RRT_C7R2", @"RRT_RANGE_C7R2");
            }
            else
            {
                // A stored 0 gives 0 with unit 0 for C7R2.
                if ((ConvertToInt32(objectToConvert: Value) == 0))
                {
                    Set(0, @"RRT_C7R2");
                    Set(0, @"RRT_RANGE_C7R2");
                }
                else
                {
                    // For example, 432000 is 5 whole days, so it is shown as 5 with unit 1.
                    if (((ConvertToInt32(objectToConvert: Value) % 86400) == 0))
                    {
                        Set((ConvertToInt32(objectToConvert: Value) / 86400), @"RRT_C7R2");
                        Set(1, @"RRT_RANGE_C7R2");
                    }
                    else
                    {
                        // For example, 36000 is 10 whole hours, so it is shown as 10 with unit 0.
                        if (((ConvertToInt32(objectToConvert: Value) % 3600) == 0))
                        {
                            Set((ConvertToInt32(objectToConvert: Value) / 3600), @"RRT_C7R2");
                            Set(0, @"RRT_RANGE_C7R2");
                        }
                        else
                        {
                            // A value with leftover seconds, such as 3660, makes both C7R2 fields
                            // mixed.
                            SetMultipleValue(@"RRT_C7R2", @"RRT_RANGE_C7R2");
                        }
                    }
                }
            }
        }

        // $callback------------------------------------------------------------

        private void HK_AA07448CEA40DA488DD9C1646E8BAA2DF4B7AEBA__OnSave()
        {
            // A mixed C7R2 field makes this guard skip the save.
            if (((!(MultipleValue(names: @"RRT_C7R2") || MultipleValue(names: @"RRT_RANGE_C7R2"))) == false))
            {
            }
            else
            {

                // The unit field chooses the multiplier for C7R2.
                switch (ConvertToInt32(objectToConvert: Get(@"RRT_RANGE_C7R2")))
                {
                    case 0:
                        {

                            // For example, 24 with unit 0 becomes 86400 seconds, which is later
                            // shown as 1 day.
                            Set((ConvertToInt32(objectToConvert: Get(@"RRT_C7R2")) * 3600), @"CONF_RECORDING_RETENTION_TIME_C7R2");
                            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C7R2");
                            break;
                        }
                    case 1:
                        {

                            // For example, 10 with unit 1 becomes 864000 seconds.
                            Set((ConvertToInt32(objectToConvert: Get(@"RRT_C7R2")) * 86400), @"CONF_RECORDING_RETENTION_TIME_C7R2");
                            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C7R2");
                            break;
                        }
                }
            }
        }

        // $callback------------------------------------------------------------

        private void HK_36961293C7E7AFC897D84549A486966DBE8A1EC2__OnGuiAction()
        {
            // Forces a mixed C7R2 unit to hours.
            if (MultipleValue(names: @"RRT_RANGE_C7R2"))
            {
                Set(0, @"RRT_RANGE_C7R2");
            }
            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C7R2");
            Enable(true, @"$buttonset");
        }

        // $callback------------------------------------------------------------

        private void HK_F30149B32DE1C7131332369FD6B05C02C2DAC20D__OnGuiAction()
        {
            // Forces a mixed C7R2 number to 0.
            if (MultipleValue(names: @"RRT_C7R2"))
            {
                Set(0, @"RRT_C7R2");
            }
            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C7R2");
            Enable(true, @"$buttonset");
        }

        // $callback------------------------------------------------------------

        private void HK_8C74621281F684EF0E4ACF144EEAF5CBCF5848DE__OnValuesReceived()
        {
            // The last channel, C8R2, starts with the same check for a mixed setting.
            if (MultipleValue(names: @"CONF_RECORDING_RETENTION_TIME_C8R2"))
            {
                SetMultipleValue(@"RRT_C8R2", @"RRT_RANGE_C8R2");
            }
            else
            {
                // Zero comes before the remainder tests, so it is shown in hours.
                if ((ConvertToInt32(objectToConvert: Value) == 0))
                {
                    Set(0, @"RRT_C8R2");
                    Set(0, @"RRT_RANGE_C8R2");
                }
                else
                {
                    // For example, 1728000 is 20 whole days, so it is shown as 20 with unit 1.
                    if (((ConvertToInt32(objectToConvert: Value) % 86400) == 0))
                    {
                        Set((ConvertToInt32(objectToConvert: Value) / 86400), @"RRT_C8R2");
                        Set(1, @"RRT_RANGE_C8R2");
                    }
                    else
                    {
                        // For example, 14400 is 4 whole hours, so it is shown as 4 with unit 0.
                        if (((ConvertToInt32(objectToConvert: Value) % 3600) == 0))
                        {
                            Set((ConvertToInt32(objectToConvert: Value) / 3600), @"RRT_C8R2");
                            Set(0, @"RRT_RANGE_C8R2");
                        }
                        else
                        {
                            // For example, 60 seconds leaves both C8R2 fields mixed, and nothing
                            // is saved until a GUI action clears them.
                            SetMultipleValue(@"RRT_C8R2", @"RRT_RANGE_C8R2");
                        }
                    }
                }
            }
        }

        // $callback------------------------------------------------------------

        private void HK_83C3109D9F581A5E6E7685A286906682221EFF1C__OnSave()
        {
            // Saving for C8R2 is skipped while either field is mixed.
            if (((!(MultipleValue(names: @"RRT_C8R2") || MultipleValue(names: @"RRT_RANGE_C8R2"))) == false))
            {
            }
            else
            {

                // Only the unit codes 0 and 1 write the C8R2 setting.
                switch (ConvertToInt32(objectToConvert: Get(@"RRT_RANGE_C8R2")))
                {
                    case 0:
                        {

                            // For example, 8 with unit 0 becomes 28800 seconds.
                            Set((ConvertToInt32(objectToConvert: Get(@"RRT_C8R2")) * 3600), @"CONF_RECORDING_RETENTION_TIME_C8R2");
                            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C8R2");
                            break;
                        }
                    case 1:
                        {

                            // For example, 90 with unit 1 becomes 7776000 seconds.
                            Set((ConvertToInt32(objectToConvert: Get(@"RRT_C8R2")) * 86400), @"CONF_RECORDING_RETENTION_TIME_C8R2");
                            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C8R2");
                            break;
                        }
                }
            }
        }

        // $callback------------------------------------------------------------

        private void HK_BD744BFB70AADB71D81C2A96A5A406F58794D42E__OnGuiAction()
        {
            // A mixed C8R2 unit is reset to hours.
            if (MultipleValue(names: @"RRT_RANGE_C8R2"))
            {
                Set(0, @"RRT_RANGE_C8R2");
            }
            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C8R2");
            Enable(true, @"$buttonset");
        }

        // $callback------------------------------------------------------------

        private void HK_2EA8A2D946F129B403DBEAD5BDF2906CF648A53C__OnGuiAction()
        {
            // A mixed C8R2 number is reset to 0.
            if (MultipleValue(names: @"RRT_C8R2"))
            {
                Set(0, @"RRT_C8R2");
            }
            // The setting is flagged changed for C8R2 whether or not a reset happened.
            SetChanged(true, @"CONF_RECORDING_RETENTION_TIME_C8R2");
            // Editing either C8R2 field enables "$buttonset", as for every other channel.
            Enable(true, @"$buttonset");
        }
    }
}

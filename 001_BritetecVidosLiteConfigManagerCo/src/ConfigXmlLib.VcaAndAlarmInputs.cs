/*
 * These are UI event handlers for a device configuration editor. They cover retention-time checks
 * on save, a lock that disables the retention fields, and the alarm-input "Active" combos, which
 * pack two stored fields into one value. They also handle the VCA profile lock and its INFO
 * messages, noise-suppression choices, fields that are enabled by an IVA or idle switch, tamper
 * and orientation settings, and the fire-detection visibility rules. Handlers read and write named
 * controls through Get/Set, and call each other by name through ExecMethod: "LockControls",
 * "EnableIVA", "EnablePlacedTaken", "CheckDisabledCondition" and "UpdateLock".
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    using System;
    using System.Windows.Forms;
    
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        /// <summary>
        /// Runs two checks before saving the retention times. First, a maximum below the minimum
        /// blocks the save. Second, lowering the maximum below the value the server holds asks for
        /// confirmation. For example, Maximum 5 with Minimum 10 shows the error and aborts. Maximum
        /// 10 against a server value of 30 shows the OK/Cancel warning.
        /// </summary>
        private void HK_49ABBA56EDA72E9A49A7A89829B72792DF24F364__OnSave()
        {
                // Check that Maximum is greater or equal to Minimum
        		if ( Changed( "Maximum" ) || Changed( "Minimum" ) )
        		{
        			// Both values go through ConvertToInt32 so that they are compared as numbers
        			// rather than as strings.
        			if( ConvertToInt32( Get("Maximum") ) < ConvertToInt32( Get("Minimum") ) )
        			{
                        // A zero maximum is exempt from the min/max check, so Maximum 0 with
                        // Minimum 10 passes on to the second check and is saved.
                        if( ConvertToInt32( Get("Maximum") ) != 0 )
                        {
        				    ShowDialog( "MessageBox",
        					    tr("The maximum retention time is less than the minimum retention time.\n\nThe retention time values will not be saved. "),
        					    tr("Retention time"),
        					    "OK",
        					    "Exclamation" );
        				    // Abort stops the pending save and Reload restores the control's
        				    // values. The return skips the lowering check, so the user sees only
        				    // one dialog.
        				    Abort( "SAVE" );
        				    Reload( CID );
        				    return;
                        }
        			}
        		}

                // Ask user if she/he wants to lower retention time
        		if( Changed( "Maximum" ) )
        		{
        			var	MaxDays = GetInt( "Maximum" );
        			// Only a decrease triggers the warning. For example, a server value of 30 and
        			// a new value of 10 gives 30 > 10, which prompts; a new value of 40 saves
        			// without asking.
        			if( ConvertToInt32( GetResponse( "Maximum" ) ) > MaxDays ) // current value on server
        			{
                        if( MaxDays != 0 )
                        {
                            DialogResult result = ShowDialog( "MessageBox",
				                tr("Decrease of the retention time leads to the loss of all data that exceed the new time limit. Click 'OK' to confirm the change. Click 'Cancel' if you want to back up important recordings first."),
				                tr("Retention time"),
				                "OKCancel",
				                "Exclamation" );
				            // Cancel aborts and reloads just as the min/max error does. OK falls
				            // through and the save goes ahead.
				            if( result == DialogResult.Cancel )
				            {
					            Abort( "SAVE" );
					            Reload( CID );
				            }
                            else
                            {
                                // Save will happen
                            }
                        }
                        else
                        {
                            // No pictures are ever saved, nothing to warn about
                        }
    			    }
    			    else
    			    {
    			    	// Save will happen
    			    }
            }
        }
        /// <summary>
        /// The Maximum and Minimum fields are editable only when Lock holds one value and that
        /// value is false. A true Lock, or a Lock showing mixed values across several selected
        /// items, disables both fields.
        /// </summary>
        private void HK_95180374D0F1AA47C5230FCF83FBF0229BA3C60E__LockControls()
        {
                if ( ! MultipleValue( "Lock" ) )
        		{
        			if ( ConvertToBool( Get("Lock") ) )
        			{
        				Enable( false, "Maximum" );
        				Enable( false, "Minimum" );
        			}
        			else
        			{
        				Enable( true, "Maximum" );
        				Enable( true, "Minimum" );
        			}
        		}
        		else
        		{
		        	Enable( false, "Maximum" );
        			Enable( false, "Minimum" );
        		}
        }
        private void HK_F9BE238DAE2924346BDB439E9C22734DE465079E__OnValuesReceived()
        {
                // Reapplies the lock rule whenever new values arrive, so the enabled state of the
                // fields matches the received Lock setting.
                ExecMethod( "LockControls" );
        }
        /// <summary>
        /// Reapplies the lock rule after the user toggles Lock. It also marks Lock as changed and
        /// enables the button set so the toggle can be saved.
        /// </summary>
        private void HK_53493166FABF54E5F81BAD3D613F61216A673ABE__OnGuiAction()
        {
                //raid1 lock
                ExecMethod( "LockControls" );

                //enable button set
                SetChanged( true, "Lock" );
                Enable( true, "$buttonset" );
        }
        private void HK_40FCE041ED6E0FD0001BA317905D6D75D1B26765__OnValuesSaved()
        {
                // Clears the changed flag that the GUI action set on Lock, once the save has
                // completed.
                SetChanged( false, "Lock" );
        }
        private void HK_1D5A6E0DDA797937C54FD3C7110FA6E22311454B__OnAction(ConfigXmlLibBase.ActionType action, string parameter)
        {
        }
        private void HK_77BC7F85EB9CD8318928A70C93663AB899E1B1CF__OnValuesReceivedCtrl()
        {
			    // Fills the Account choices from the container's name-to-name value map.
			    SetValueMap( Get("STORAGE_ACCOUNT_CONTAINER", "valuemap_key_name_val_name"), "Account");
			    // FaceDetection/Account is given the id-to-name map only when the system value
			    // $DevCap.BestFace converts to true. Otherwise its map is left as it was.
			    if( ConvertToBool( GetSysVal("$DevCap.BestFace") ) )
			    {
				    SetValueMap( Get("STORAGE_ACCOUNT_CONTAINER", "valuemap_key_id_val_name"), "FaceDetection/Account");
	            }
        }
        private void HK_1F3D8D523E5DA2F474922CF0A007000B2C8DCF2A__OnValuesReceived()
        {
                // Copies the value map read from rcpp:0C990C30n1 onto the Format control.
                SetValueMap( GetValueMap("rcpp:0C990C30n1"), "Format" );
        }
        private void HK_D1E2CAE548C91DC26F5F0D149F217A5D14F57046__OnValuesReceived()
        {
                // Same as the handler above, but the value map comes from rcpp:0D090C30n1.
                SetValueMap( GetValueMap("rcpp:0D090C30n1"), "Format" );
        }
        private void HK_231AE4589C150F54A2D70B43D8A263DA6E1003D1__OnGuiAction()
        {
                ShowPage( "Accounts" );
        }
        /// <summary>
        /// Builds the combined "Active" value for alarm input 1. The choices come from entry "0" of
        /// CONF_ALARM_INPUT_008D_0B87. The value is the LH_VAL_1 string followed by the
        /// SUPERVISED_1 string, so "1" and "0" give "10". The handler below splits that value back
        /// apart.
        /// </summary>
        private void HK_B0B60B77349882D630C48EC75F4F9A1EE996960F__OnValuesReceived()
        {
                SetValueMap( GetValueMap("CONF_ALARM_INPUT_008D_0B87", "0"), "Active" );

        		string	val = "0";
        		// The pair can only be joined when both parts hold a single value. If either shows
        		// mixed values, Active is marked as multiple instead.
        		if( ! MultipleValue( "CONF_ALARM_INPUT_LH_VAL_1" ) && ! MultipleValue( "CONF_ALARM_INPUT_SUPERVISED_1" ) )
        		{
        			val = Get("CONF_ALARM_INPUT_LH_VAL_1") + Get("CONF_ALARM_INPUT_SUPERVISED_1");
        			Set( val, "Active" );
        		}
        		else
        		{
        			// Set multiple
        			SetMultipleValue( "Active" );
        		}

        		// Since mode names contains '/' the active and inactive mode are indentical. So, we need to hack active/inactive mode indication
        		if( Exists("ActiveMode") )
        		{
        			// Both mode controls get the same map from VCOL_MODENAME, as the comment above
        			// explains.
        			SetValueMap( Get("VCOL_MODENAME", "viom_s1_value"), "ActiveMode");
        			SetValueMap( Get("VCOL_MODENAME", "viom_s1_value"), "InactiveMode");
        		}
        }
        /// <summary>
        /// Splits the chosen Active value back into its two stored fields. The combo itself is
        /// marked unchanged so that only the real fields are saved. Value must have at least two
        /// characters, because Substring(1,1) throws ArgumentOutOfRangeException on anything
        /// shorter.
        /// </summary>
        private void HK_264A4774468CA276157C81B009C9A846A5B405D0__OnGuiAction()
        {
                SetChanged( false, CID );
                Enable( true, "$buttonset" );

                Set( Value.Substring(0,1), "CONF_ALARM_INPUT_LH_VAL_1" );
                Set( Value.Substring(1,1), "CONF_ALARM_INPUT_SUPERVISED_1" );
                // Both parts are flagged as changed even if the user only altered one digit, so
                // the pair is always saved together.
                SetChanged( true, "CONF_ALARM_INPUT_LH_VAL_1", "CONF_ALARM_INPUT_SUPERVISED_1" );
        }
        private void HK_F20F67D5873D27F0B13B73CA9D75FC04D83A9E2C__OnValuesReceived()
        {
                // Alarm input 2 uses entry "1" of the same map, and its LH_VAL_2 and SUPERVISED_2
                // fields are joined in the same way as input 1.
                SetValueMap( GetValueMap("CONF_ALARM_INPUT_008D_0B87", "1"), "Active" );

        		string	val = "0";
        		if( !MultipleValue( "CONF_ALARM_INPUT_LH_VAL_2" ) && !MultipleValue( "CONF_ALARM_INPUT_SUPERVISED_2" ) )
        		{
        			val = Get("CONF_ALARM_INPUT_LH_VAL_2") + Get("CONF_ALARM_INPUT_SUPERVISED_2");
        			Set( val, "Active" );
        		}
        		else
        		{
        			// Set multiple
        			SetMultipleValue( "Active" );
        		}
        }
        /// <summary>
        /// Same split as for input 1, writing the two characters into the input 2 fields.
        /// </summary>
        private void HK_89E28299C817BCEAE9A96B3C6464EC88BEB0B963__OnGuiAction()
        {
                SetChanged( false, CID );
                Enable( true, "$buttonset" );

                Set( Value.Substring(0,1), "CONF_ALARM_INPUT_LH_VAL_2" );
                Set( Value.Substring(1,1), "CONF_ALARM_INPUT_SUPERVISED_2" );
                SetChanged( true, "CONF_ALARM_INPUT_LH_VAL_2", "CONF_ALARM_INPUT_SUPERVISED_2" );
        }
        private void HK_AF4328B48332626E7EBB4D81684BBC94AAB296BC__CheckDisabledCondition(object val)
        {
                // The lockState attribute of VCA_PROFILE_SELECT drives the page. If it is null or
                // empty, the page is enabled and shows the temporary-activation note; any text
                // disables the whole page.
                string state = Get("../VIDEO_LINE_SELECTION/VCA_PROFILE_SELECT", "lockState" );
                Enable( String.IsNullOrEmpty(state), "$page" );
                
                if( String.IsNullOrEmpty(state) )
	                SetAttribute( tr("Note that the VCA profile is only temporarily activated here for configuration purposes. When you leave this page, VCA again follows the 'Main Operation' settings."), "msg", "INFO");
	        
                // Passes the same lockState to LOCK_SCRIPT's UpdateLock, so the lock handlers
                // there can show or hide their INFO text.
                ExecMethod( "../LOCK_SCRIPT", "UpdateLock", state );
        }
        private void HK_BBA794A8F7671D8BE4DD8953F5BA768FD6FE7FAB__OnAction()
        {
                //Update locking script when disable type selection
                ExecMethod( "../VIDEO_LINE_SELECTION", "CheckDisabledCondition", true );
        }
        /// <summary>
        /// Shows the lock text as the INFO message, and makes INFO visible only when that text is
        /// not empty.
        /// </summary>
        private void HK_AFC2DB3B517BF50C301F81301F1CE53D24C535D4__UpdateLock(string state)
        {
                SetAttribute( state, "msg", "INFO" );
    	        Visible( state != "" , "INFO");
        }
        private void HK_4A8D6291CF9E99D71B0448F75F1285FB8AE53F96__OnValuesReceivedCtrl()
        {
                // Sets the editmode attribute of VCA_PLUGIN_TASKS to "1" each time values arrive.
                SetAttribute( "1", "editmode", "VCA_PLUGIN_TASKS" );
        }
        private void HK_BC9D7B09FA658849D0DC05DB8D2B9429A4CAD3AD__UpdateLock(string state)
        {
        }
        private void HK_B7D85901681FBCBFB242361E7CC6E9701BFE8FA4__OnValuesReceivedCtrl()
        {
    		    // With one cell or fewer, the three tuning fields are disabled. Otherwise
    		    // MinObjectSize is capped at the cell count, so a Cells value of 20 gives maxval
    		    // "20".
    		    if( GetInt("Cells") <= 1 )
    		    {
    			    Enable( false, "MinObjectSize", "Sensitivity", "DebounceTime" );
    		    }
    		    else
    		    {
    			    // limit max value
    			    SetAttribute( Get("Cells"), "maxval", "MinObjectSize" );
    		    }
        }
        private void HK_701CD84820AA7D78ED172CE10D9008DD37F013B5__UpdateLock(string state)
        {
                SetAttribute( state, "msg", "INFO" );
	            Visible( state != "" , "INFO");
        }
        private void HK_42B9234B16DE2BFF9E8135D1BF6534EEFBF00844__OnValuesReceivedCtrl()
        {
                // Same as the tasks handler, but for VCA_PLUGIN_IP.
                SetAttribute( "1", "editmode", "VCA_PLUGIN_IP" );
        }
        private void HK_D7D3A370F045A7827CEFF4585D5E1EB6CE473F6D__UpdateLock(string warning)
        {
                bool state = false;
        		// An empty warning reads the profile's hasConfig attribute. Any other warning
        		// becomes the INFO message.
        		if( warning == "")
	                state = ( Get("../VIDEO_LINE_SELECTION/VCA_PROFILE_SELECT", "hasConfig") == "True" ) ;
                else
                    SetAttribute( warning, "msg", "INFO" );
		
                // also in err tooltip
                Visible( warning != "" , "");
        }
        private void HK_800231600200A3F58511BBC1B94F63D6861FFFBB__OnValuesReceivedCtrl()
        {
            try
            {
                // Selects the noise-suppression choices from the control's numeric value. "False"
                // leaves them untouched.
                String val = Get( CID );
                bool hasPerimeter = ConvertToBool( GetSysVal("$has_perimeter"));
                if( val == "False" )
                    return;
                // Convert.ToByte throws on text that is not a number or is outside 0–255. The
                // catch below swallows that, so no maps change.
                Byte newval = Convert.ToByte(val);

                // Only the values 0–4, 11 and 12 adjust the maps. Values 5–10 and 13 and above
                // leave the noise-suppression choices as they were.
                if( newval < 5 || newval == 11 || newval == 12 )
                {
                    // The values 2, 3 and 12 always get Off/Medium/Strong. The values 0, 1 and 4
                    // get it only when $has_perimeter is true. For example, 4 without perimeter
                    // goes to the else branch and offers only Off and Strong.
                    if ( newval == (byte)2 || newval == (byte)3 || newval == (byte)12 || ( hasPerimeter && ( newval == (byte)0 || newval == (byte)1 || newval == (byte)4 ) ) )
                    {
                        SetValueMap( tr("0=Off|1=Medium|2=Strong"), "../General/NoiseSuppression");
                    }
                    else
                    {
                        // The display map shows 1 as "Strong", while the value map keeps only the
                        // keys 0 and 2.
                        SetAttribute( tr("0=Off|1=Strong|2=Strong"), "displaymap", "../General/NoiseSuppression");
                        SetValueMap( tr("0=Off|2=Strong"), "../General/NoiseSuppression");
                    }
                }
            }
            catch ( Exception ex )
            {
                // Log error msg		
            }
        }
        /// <summary>
        /// Enables or disables every IVA-dependent field from the text flag. Text that
        /// Convert.ToBoolean rejects leaves IVA false, so all of those fields are disabled.
        /// </summary>
        private void HK_438623BE9F34415A9E6E1B85CF3F2CE354ECA816__EnableIVA(string iva)
        {
                bool IVA = false;
                try
                {
                    IVA = Convert.ToBoolean(iva);
                }
                catch ( Exception ex )
                {
                    // Log error msg		
                }		
                if( Exists("Color") )	
                    Enable( IVA, "Color");
                // The list spans this control's own fields and several sibling sections
                // (Stationary, IdleRemoved) by relative path. A new dependent field has to be
                // added here to follow the switch.
                Enable( IVA, 
                    "Color", 
                    "Polygon", 
                    "FaceDetection", 
                    "Snapshot",
                    "SeparateTrailer",
                    "FlexibleShape",
                    "Sensitivity", 
                    "NoiseSuppression", 
                    "MinObjectAreaM", 
                    "MinObjectAreaP", 
                    "../Stationary/StoppedDebounceTime",
                    "../IdleRemoved/IdleDebounceTime", 
                    "../Stationary/StationaryVehicle",
                    "../Stationary/StationaryPerson",
                    "../Stationary/StartedStopped",
                    "../IdleRemoved",
                    "../IdleRemoved/MinStaticObjectAreaP",
                    "../IdleRemoved/MaxStaticObjectAreaP",
                    "../IdleRemoved/MinStaticObjectAreaM",
                    "../IdleRemoved/MaxStaticObjectAreaM"
                    );
        }
        /// <summary>
        /// Applies the current switch value as soon as values arrive, so the dependent fields start
        /// in the right enabled state.
        /// </summary>
        private void HK_4CC4C79B643A4196473F9CE1A51DDA424BAE02A2__OnValuesReceivedCtrl()
        {
                // grayed out attributes
                ExecMethod( ".", "EnableIVA", Get( CID ) );
        }
        /// <summary>
        /// Reapplies the same rule after the user flips the switch, and enables the button set so
        /// the change can be saved.
        /// </summary>
        private void HK_49E3F265DF19FED55A2E8E84925D12DA46314D8C__OnGuiAction()
        {
                // grayed out attributes
                ExecMethod( ".", "EnableIVA", Get(CID) );
                Enable( true, "$buttonset" );
        }
        /// <summary>
        /// Works like EnableIVA, but for the idle/removed fields. Text that Convert.ToBoolean
        /// cannot parse leaves them disabled.
        /// </summary>
        private void HK_F52F3A5AA936BAA8B0B9A35959B8143813B3CCB0__EnablePlacedTaken(string enable)
        {
                bool state = false;
                try
                {
                    state = Convert.ToBoolean(enable);
                }
                catch ( Exception ex )
                {
                    // Log error msg		
                }		
                Enable( state,
                    "IdleDebounceTime",
                    "MinStaticObjectAreaP",
                    "MaxStaticObjectAreaP",
                    "MinStaticObjectAreaM",
                    "MaxStaticObjectAreaM"
                    );
        }
        private void HK_2308F6B01EAB8AD424D7E945DF1005D8847D02D4__OnValuesReceivedCtrl()
        {
                // grayed out attributes
                ExecMethod( ".", "EnablePlacedTaken", Get( CID ) );
        }
        private void HK_F5328CC761839BF49CCC5CF98F20D305C7B7CA87__OnGuiAction()
        {
                // grayed out attributes
                ExecMethod( ".", "EnablePlacedTaken", Get(CID) );
                Enable( true, "$buttonset" );
        }
        private void HK_B138A188E15BDF454A4BAB62F85C1B73FC2DDEE8__UpdateLock(string state)
        {
                // Sets the INFO message to the lock text and shows it only when the text is not
                // empty.
                SetAttribute( state, "msg", "INFO" );
		        Visible( state != "" , "INFO");
        }
        private void HK_2AF2F07C13B41E0D90AA14B404B3A7BFBA88DF87__OnValuesReceivedCtrl()
        {
                // Sets the editmode attribute of VCA_PLUGIN_METADATA to "1" each time values
                // arrive.
                SetAttribute( "1", "editmode", "VCA_PLUGIN_METADATA" );
        }
        /// <summary>
        /// Runs the tamper-page lock update. With no warning, each tamper section that exists is
        /// shown only if the profile's hasConfig attribute is "True". When the sections are shown
        /// and the thermal line is not selected, the enable state of the sub-fields is adjusted
        /// further. A non-empty warning skips all of that and becomes the INFO message.
        /// </summary>
        private void HK_2847154DCC6C889D3F8449215FF4E2330773161F__UpdateLock(string warning)
        {
                bool state = false;
	            if( warning == "")
	            {
                    state = ( Get("../VIDEO_LINE_SELECTION/VCA_PROFILE_SELECT", "hasConfig") == "True" ) ;
                    if( Exists("../SceneQuality") )
                    {
        	            Visible( state, "../SceneQuality");
                    }
                    if( Exists("../GlobalChangeISuddenSceneChanges") )
                    {
        	            Visible( state, "../GlobalChangeISuddenSceneChanges");
                    }
                    if( Exists("../GlobalChangeIIReferenceImageCheck") )
                    {
        	            Visible( state, "../GlobalChangeIIReferenceImageCheck");
                    }
                    if( Exists("../GlobalChangeIII") )
                    {
        	            Visible( state, "../GlobalChangeIII");
                    }
                    if( Exists("../TamperEdit") )
                    {
        	            Visible( state, "../TamperEdit");
                    }
                    if( state )
                    {
	                    bool isTi = GetSysValBool("$isthermallineselected");
	                    if(! isTi)
	                    {
                            if( !GetSysValBool( "$fw_version_be(610)" ) ) // Skip change for 6.10
                            {
        			            // The trigger delay, sensitivity and edge-check fields follow the
        			            // current UseReferenceImage value. This runs only when the
        			            // $fw_version_be(610) system value is false.
        			            Enable( Get("../GlobalChangeIIReferenceImageCheck/UseReferenceImage"), 
					                    "../GlobalChangeIIReferenceImageCheck/TriggerDelay", 
					                    "../GlobalChangeIIReferenceImageCheck/ReferenceImageSensitivity", 
					                    "../GlobalChangeIIReferenceImageCheck/VCA_EDGE_CHECK");
        		            }
		
                            if( GetSysValBool( "$fw_version_be(630)" ) ) // skip changes for 6.30 or below
                            {
						        // Lock isensitivity for VCA_ALGORITHM=viproc_c*
                                if( Get("../GlobalChangeISuddenSceneChanges/VCA_ALGORITHM").StartsWith("viproc_c") )
                                {
							        Enable( false, "../SceneQuality/SceneTooNoisyEnabled", "../SceneQuality/SceneTooNoisy" ); // VI_5002
                                }
                                else
                                {
							        Enable( true, "../SceneQuality/SceneTooNoisyEnabled", "../SceneQuality/SceneTooNoisy" ); 
                                }
                            }
						    // The bright and dark checkboxes are enabled unconditionally whenever
						    // this branch runs.
						    Enable( true, "../SceneQuality/SceneTooBrightEnabled", "../SceneQuality/SceneTooDarkEnabled" ); 
					
						    // Lock isensitivity for VCA_ALGORITHM=viproc_c*
                            if( Get("../GlobalChangeISuddenSceneChanges/VCA_ALGORITHM").StartsWith("viproc_c") )
                            {
							    Enable( false, "../GlobalChangeISuddenSceneChanges/Enabled", "../GlobalChangeISuddenSceneChanges/Changed", "../GlobalChangeISuddenSceneChanges/VCASensitivity" ); // VI_5002
                            }
                            else
                            {
							    Enable( true, "../GlobalChangeISuddenSceneChanges/Enabled", "../GlobalChangeISuddenSceneChanges/Changed", "../GlobalChangeISuddenSceneChanges/VCASensitivity" ); 
                            }
						    // The set-reference button is always enabled once the non-thermal
						    // branch runs.
						    Enable( true, "../GlobalChangeIIReferenceImageCheck/SET_REFERENCE" ); 
                        }
                    }
                }
                else
                {
                    SetAttribute( warning, "msg", "INFO" );
                }		
                // also in err tooltip
                Visible( warning != "" , "");
        }
        private void HK_DDB639C1EC46D0A31701A5ED0208D3F28F57F3C3__OnValuesReceived()
        {
			    // TooBrightSensitivity and TooDarkSensitivity are shown only while this checkbox's
			    // value is true.
			    bool val = GetBool( CID );
                
			    Visible( val, "TooBrightSensitivity", "TooDarkSensitivity" ); 
        }
        private void HK_212B33355EF65BA539BE1FA985D8C011E5870C15__OnValuesReceivedCtrl()
        {
                // Update locking script
                // Update locking script when disable type selection
                ExecMethod( "../VIDEO_LINE_SELECTION", "CheckDisabledCondition", true );
        }
        private void HK_DB45C85D119EC8787B310846EF935D0AE89305DF__OnSave()
        {
                // give the task some time to set reference orientation before re-loading
                Reload( 500, "ORIENTATION_REF", "ORIENTATION" );
        }
        private void HK_B69353D0A5A7439ACB53D67F9640A7C988D85059__OnValuesReceivedCtrl()
        {
                // Any value other than the 24-zero string enables CameraMoved. The zero string
                // disables both fields and writes the not-set note into OrientationDeviation.
                if( Get( CID ) != "000000000000000000000000")
                {
                    Enable( true, "CameraMoved");
                }
                else
                {
                    Enable( false,"OrientationDeviation" ); // No deviation if not set yet
                    Set( tr("No reference position is set."), "OrientationDeviation");
                    Enable( false,"CameraMoved" ); // No alert if not set yet
                }
        }
        /// <summary>
        /// When the read fails the reference is treated as not set, so deviation and alert are
        /// disabled until values arrive again.
        /// </summary>
        private void HK_24B1BEBF5D70C85EACE75549EC0EDDAE32B6D5E2__OnValuesReceived(Status status)
        {
                // Applies the same disabled state as the zero-reference case whenever the read
                // status is not Ok.
                if ( status != Status.Ok )
                {
                    Enable( false,"OrientationDeviation" ); // No deviation if not set yet
                    Set( tr("No reference position is set."), "OrientationDeviation");
                    Enable( false,"CameraMoved" ); // No alert if not set yet
                }
        }
        private void HK_C173F50B0FA413705DDF9583D163B2D844712FAB__OnLoad()
        {
        }
        private void HK_9CD57646F0153A6FA1F9F8566861409AF710D355__OnGuiAction()
        {
                // Update locking script when disable type selection
                ExecMethod( "../VIDEO_LINE_SELECTION", "CheckDisabledCondition", true );
		        // Writes the chosen value into LOCK_SCRIPT/CONF_VAM under the key "RiF".
		        SetByKey( Value, "RiF", "../LOCK_SCRIPT/CONF_VAM" );

                //Enable button set
                Enable( true, "$buttonset" );	
        }
        private void HK_3272EA545B3EA4E4F29BF1FBE8061A77D9C6A87A__OnGuiAction()
        {
                // Update locking script when disable type selection
                ExecMethod( "../VIDEO_LINE_SELECTION", "CheckDisabledCondition", true );
        }
        private void HK_26860A564A0106707BAF519FD49EE6A52517AC37__OnSave()
        {
                // give the task some time to set reference orientation before re-loading
                Reload( 500, "../TamperEdit/VCA_TAMPER_EDIT" );
        }
        private void HK_89EDF7F0E85410D4CABA7955D41877BBCCCDFF5A__OnValuesReceivedCtrl()
        {
                // Update locking script when disable type selection
                ExecMethod( "../VIDEO_LINE_SELECTION", "CheckDisabledCondition", true);
        }
        private void HK_495E4905F9014E0CF2CF229559A1D9D56D747C01__OnValuesReceived()
        {
                // check if Camera Trainer is disabled
                String state = "";
                // The disabled note appears only when Tag is 90 and SOD is false. In every other
                // case an empty message is set, which hides INFO.
                if( ConvertToByte( Get( CID, "Tag") ) == (byte)90 && !GetBool( CID, "SOD"))
                {
        			state = tr("Camera Trainer is disabled.");
                }
		        SetAttribute( state, "msg", "INFO" );
		        Visible( state != "" , "INFO");
        }
        /// <summary>
        /// Ignores the incoming lock text when Output has Tag 90 and SOD false, and shows the
        /// disabled note instead. Only when the final text is empty does the Samples section become
        /// visible, following the profile's hasConfig attribute.
        /// </summary>
        private void HK_7F4684B33243A5D21A5520EA62C69B827F528A7D__UpdateLock(string state)
        {
            bool	vcaState = false;
                // check if Camera Trainer is disabled
                if( ConvertToByte( Get( "Output", "Tag") ) == (byte)90 && !GetBool( "Output", "SOD") )
        	{
        			state = tr("Camera Trainer is disabled.");
        	}
		        SetAttribute( state, "msg", "INFO" );
		        Visible( state != "" , "INFO");
        	
                if( state == "")
                {
                    vcaState = ( Get("../VIDEO_LINE_SELECTION/VCA_PROFILE_SELECT", "hasConfig") == "True" ) ;
                    if(Exists("../Samples"))
                    {
        			    Visible( vcaState, "../Samples" );
                    }
                }
        }
        private void HK_052A062C039997147C2B9A652D2188A4C6342B75__UpdateLock(string state)
        {
                SetAttribute( state, "msg", "INFO" );
	            Visible( state != "" , "INFO");
        }
        private void HK_A79598624636D252D0F2B097287D12F3E55B6883__OnValuesReceived()
        {
                // Flames handler that reads the sibling "Enabled" field. Automask is enabled if
                // either flames or smoke is on. For example, flames off with smoke on still
                // enables Automask.
                bool val = GetBool( "Enabled" );
                Visible( val, "Sensitivity", "VerificationTime" );

                Enable( GetBool( "Enabled" ) || GetBool( "../Smoke/Enabled" ), 
                    "../FireDetection/Automask" );
        }
        private void HK_38B0CB0ED419EA95E6ECA2CF070F7321F46FB226__OnValuesReceived()
        {
                // Same rule as the handler above, but the flames state is read from this control's
                // own value.
                bool val = GetBool( CID );
                Visible( val, "Sensitivity", "VerificationTime" );

                Enable( GetBool( CID ) || GetBool( "../Smoke/Enabled" ), 
                    "../FireDetection/Automask" );
        }
        private void HK_E11C6906F50920E113B79BE2AABAE7A00F5BEE22__OnValuesReceived()
        {
                // Smoke counterpart of the flames handler: it checks the sibling Flames state for
                // the Automask rule.
                bool val = GetBool( "Enabled" );
                Visible( val, "Sensitivity", "VerificationTime" );

                Enable( GetBool( "Enabled" ) || GetBool( "../Flames/Enabled" ), 
                    "../FireDetection/Automask" );
        }
        private void HK_5B2F0BCE1E572860DD11A50E5281CB38F948D2E8__OnValuesReceived()
        {
                // Smoke counterpart again, this time reading the smoke state from this control's
                // own value.
                bool val = GetBool( CID );
                Visible( val, "Sensitivity", "VerificationTime" );

                Enable( GetBool( CID ) || GetBool( "../Flames/Enabled" ), 
                    "../FireDetection/Automask" );
        }
        /// <summary>
        /// After any user change, recomputes the visibility for flames and smoke and the Automask
        /// enable state together, so the two sections stay consistent. It then enables the button
        /// set.
        /// </summary>
        private void HK_732CB4ED6D7D78E245DAFBFD99D2FF90C65FAAD7__OnGuiAction()
        {
		        // Flames
		        bool	val = GetBool( "../Flames/Enabled" );
		        Visible( val, "../Flames/Sensitivity", "../Flames/VerificationTime" );
		
		        // Smoke
		        val = GetBool( "../Smoke/Enabled" );
		        Visible( val, "../Smoke/Sensitivity", "../Smoke/VerificationTime" );

                // Automask
                Enable( GetBool( "../Smoke/Enabled" ) || GetBool( "../Flames/Enabled" ), 
                    "../FireDetection/Automask" );

                // Button set
                Enable( true, "$buttonset" );
        }
    }
}

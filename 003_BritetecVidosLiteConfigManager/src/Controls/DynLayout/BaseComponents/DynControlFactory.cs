using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Settings;
using Attributes = Britetec.VidosLite.ConfigManager.DynLayout.Attributes;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents
{
    public class DynControlFactory
    {
        public static string tr(string text) => Translator.Translate(nameof(DynControlFactory), text);

        /// <summary>
        /// Compares the protected IDynControl members against 
        /// its ConfigXmlNode which holds all necessary information
        /// to construct a complex IDynControl element.
        /// </summary>
        /// <param name="xmlNode">Holds additional information like attributes which need to be applied to the element</param>
        /// <param name="idcElement">
        /// The IDynControl element on which the properties should be applied.
        /// Expecting ControlID and ID and CsSrc to be already set. 
        /// </param>
        private static void SetProperties(ConfigXmlNode xmlNode, IDynControl idcElement, LogicDynTabPage topLevelParent, IDynControlGroup parentControl)
        {
            // Top-level nodes use their own label as the translation context, and children inherit
            // their parent's context.
            string context = parentControl == null ? xmlNode.Label : parentControl.Info.TranslationContext;
            idcElement.Info.ConfigXmlNode = xmlNode;
            idcElement.Info.IDynParentControl = topLevelParent;
            idcElement.Info.TranslationContext = context;
            idcElement.ParentControl = parentControl;
            idcElement.Info.AbsoluteCID = xmlNode.AbsoluteCID;
            // CsSrc is never left null, so callers can look up methods without a null check.
            idcElement.Info.CsSrc = xmlNode.ConfigXmlCsSrc ?? new Dictionary<Methods, ConfigXmlCsSrc>();
            if (!(idcElement is DynValueContainer))
            { 
                if (idcElement.Control != null)
                {
                    idcElement.Control.Tag = idcElement;
                    if (Settings.Settings.TestAut)
                    {
                        // In test automation mode the control name is the absolute CID, which
                        // gives each control a stable, unique name.
                        idcElement.Control.Name = xmlNode.AbsoluteCID;
                    }
                }

                if (!String.IsNullOrEmpty(xmlNode.Label))
                {
                    String translatedLabel = LogicDynTabPage.tr(context, xmlNode.Label);
                    String unit;
                    if (xmlNode.Attributes.TryGetValue("unit", out unit))
                    {
                        // When unit is null the label text is dropped and only the brackets
                        // remain.
                        translatedLabel = string.Format("{0} [{1}]", (unit == null ? String.Empty : translatedLabel), unit);
                    }
                    idcElement.Info.Label = translatedLabel;
                }
            }

            // FinishControlCreation runs before the margin and attributes are set, so those values
            // are applied to the finished control.
            idcElement.FinishControlCreation();
            if(idcElement.Control != null)
            {
                // Don't simplify following code to "!IIxdalinControl" or omit 'as' operator because converting a non-IIxdalinControl to IIxdalinControl would yield a NULL reference
                if (idcElement.Control as IIxdalinControl is IIxdalinControl ibc)
                {
                    idcElement.Control.Margin = new Padding(WinUtil.REM_0_5, 0, 0, ibc.HasStatusArea ? 0 : IxdalinStyle.PaddingBottomWarningRect);
                }
                else
                {
                    idcElement.Control.Margin = idcElement.DefaultMargin;
                }

            }
            
            idcElement.SetAttributes(xmlNode.Attributes);

            string tableLayoutPanelLocation = null;
            // A tlplocation attribute places the control through DynTableLayoutHelper, and then it
            // is not added to parentControl directly.
            if (xmlNode.Attributes.TryGetValue("tlplocation", out tableLayoutPanelLocation))
            {
                DynTableLayoutHelper.AttachControl(idcElement);
            }
            else
            {
                parentControl?.AddControl(idcElement);
            }
        }

        private static void SetProperties(IDynControl idcElement, IDynControlGroup parentControl, string id, string cid)
        {
            idcElement.Info.ID = id;
            idcElement.Info.ControlID = cid;
            // Without a parent, no translation context, top-level parent or absolute CID is set.
            // The control is then only given its IDs.
            if (parentControl != null)
            {
                idcElement.Info.TranslationContext = parentControl.Info.TranslationContext;
                idcElement.Info.IDynParentControl = parentControl.Info.IDynParentControl;
                idcElement.ParentControl = parentControl;
                idcElement.Info.AbsoluteCID = parentControl.Info.ToAbsoluteCID(cid);
                parentControl?.AddControl(idcElement);
            }
            if (idcElement.Control != null)
            {
                idcElement.Control.Tag = idcElement;
            }

            idcElement.FinishControlCreation();
            // Reset runs after FinishControlCreation, so the control starts from its initial
            // value.
            idcElement.Reset();
        }

        /// <summary>
        /// Replaces '*' in all cid attributes with <param name="vmi"/> value
        /// </summary>
        /// <param name="parent">Debugging, comparing list item to Folder item</param>
        /// <param name="xmlNode">The element of which the cid should be modified</param>
        /// <param name="vmi">the attribute which holds the actual list component item</param>
        public static void Resolve(string parent, ConfigXmlNode xmlNode, ValueMapItem vmi, int index, string attr)
        {
            // If no index is given, the item value is parsed as the index. When parsing fails,
            // index becomes 0.
            if (index == -1)
                int.TryParse(vmi.Value, out index);

            // ID is resolved from its own pattern, falling back to the CID pattern when no ID
            // is set.
            xmlNode.ID = (String.IsNullOrEmpty(xmlNode.ID) ? xmlNode.CID : xmlNode.ID).Replace("*", vmi.Value);
            xmlNode.CID = xmlNode.CID.Replace("*", vmi.Value);
            xmlNode.AbsoluteCID = xmlNode.AbsoluteCID.Replace("*", vmi.Value);

            foreach(var dyn in DynamicAttributes)
            {
                if (xmlNode.Attributes.ContainsKey(dyn))
                    xmlNode.SetAttribute(dyn, xmlNode.Attributes[dyn].Replace("*", vmi.Value));
            }

            string tableLayoutPanelLocation = null;
            if (xmlNode.Attributes.TryGetValue("tlplocation", out tableLayoutPanelLocation))
            {
                // tlplocation uses the numeric index, not vmi.Value, so grid positions stay
                // numeric.
                xmlNode.SetAttribute("tlplocation", tableLayoutPanelLocation.Replace("*", index.ToString()));
            }

            // bind node
            xmlNode.SetAttribute(attr, vmi.DisplayString);

            // call on child nodes, be aware of possible infinite loop or not needed calls!
            foreach (var child in xmlNode.ConfigXmlChildNodes)
            {
                // The same vmi and index are passed to every descendant, so a nested '*' is
                // replaced by the outer item's value.
                Resolve(parent, child, vmi, index, attr);
            }
        }

        public static string[] DynamicAttributes = { "id", "cid", "profile" };
        
        private static IDynControl Create(String dbType, Attributes attributes, bool forms)
        {
            // An unknown control type returns null, and callers skip SetProperties when that
            // happens.
            if (!DynControlCollection.Control.TryGetValue(dbType, out var classInfo))
                return null;

            if (forms)
            {
                return classInfo.CreateControl(attributes);
            }
            else
            {
                return classInfo.CreateWebControl(attributes);
            }
        }

        public static IDynControl Create(ConfigXmlNode element, LogicDynTabPage topLevelParent, IDynControlGroup parentControl, ConfigType type)
        {
            IDynControl dynControlled = null;

            // control attribute may not be present when parsing tag folder, setting cbType
            String cbType;
            if (!element.Attributes.TryGetValue("control", out cbType))
            {
                if (element is ConfigXmlGroup)
                {
                    // A group without a control attribute defaults to the forms group box class
                    // name. Any other node without one yields null.
                    cbType = DynGroupBoxBase<FormsDynGroupBoxControl>.GetClassInfo().Name;
                }
                else
                {
                    return null;
                }
            }

            dynControlled = Create(cbType, element.Attributes, type == ConfigType.Forms);

            if (dynControlled != null)
            {
                SetProperties(element, dynControlled, topLevelParent, parentControl);
            }
            return dynControlled;
        }

        public static IDynControl Create(ConfigXmlNode element, LogicDynTabPage topLevelParent, IDynControlGroup parentControl = null)
        {
            return Create(element, topLevelParent, parentControl, topLevelParent.ConfigType);
        }

        //Creates a dynamic control element for use in IDynScript. Also the value of the control is set via the constructors.
        public static T CreateDynControl<T>(string cid, IDynControlGroup dynParentControl) where T : class, IDynControl, new()
        {
            return CreateDynControl<T>(cid, cid, dynParentControl);
        }

        //Creates a dynamic control element for use in IDynScript. Also the value of the control is set via the constructors.
        public static T CreateDynControl<T>(string id, string cid, IDynControlGroup dynParentControl) where T : class, IDynControl, new()
        {
            var control = new T();

            if (control != null)
            {
                SetProperties(control, dynParentControl, id, cid);
            }

            return control;
        }

        // Creates a dynamic control element for use in IDynScript. Also the value of the control is set via the constructors.
        public static IDynControl CreateDynControl(string dbType, string cid, IDynControlGroup dynParentControl)
        {
            IDynControl dynControlled = null;
            bool forms = true;

            if(String.IsNullOrEmpty(dbType))
            {
                return null;
            }
            else
            {
                if(dynParentControl != null && dynParentControl.Info.IDynParentControl != null)
                {
                    // The forms setting is inherited from the top-level parent when one exists;
                    // otherwise it defaults to forms.
                    forms = dynParentControl.Info.IDynParentControl.ConfigType == ConfigType.Forms;
                }
                dynControlled = Create(dbType, new AttributesClass(), forms);
            }

            if (dynControlled != null)
            {
                SetProperties(dynControlled, dynParentControl, cid, cid);
            }

            return dynControlled;
        }
    }
}

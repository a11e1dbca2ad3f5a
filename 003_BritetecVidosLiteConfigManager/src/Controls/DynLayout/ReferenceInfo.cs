/*
 * Defines two types whose equality is based on their contents rather than their identity, so that
 * equal instances match in collections and hash-based lookups. ReferenceInfo pairs a name with a
 * ReferenceType; Reference ties an attribute name and value to either a dynamic control or a
 * control group.
 */
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout
{
  //---------------------------------------------
  // ReferenceInfo object
  //---------------------------------------------
  public class ReferenceInfo
  {
    public string Name = "";
    public ReferenceType ReferenceType;

    public ReferenceInfo(string name, ReferenceType type)
    {
      Name = name;
      ReferenceType = type;
    }

    public override bool Equals(object obj)
    {
      return obj is ReferenceInfo &&
             ((obj as ReferenceInfo).Name == Name &&
              (obj as ReferenceInfo).ReferenceType == ReferenceType);
    }

    public override int GetHashCode()
    {
      // Equal objects share Name and type and therefore the same hash; a null Name makes this call
      // throw.
      return Name.GetHashCode() + (int)ReferenceType;
    }
  }

  //---------------------------------------------
  // Reference object
  //---------------------------------------------
  public class Reference
  {
    public string Name = "";
    public string Value = "";
    public IDynControl Control;
    public IDynControlGroup Group;

    /// <summary>
    /// Each constructor sets only one of Control or Group, so the other stays null.
    /// </summary>
    public Reference(string attrName, string attrValue, IDynControl control)
    {
      Name = attrName;
      Value = attrValue;
      Control = control;
    }

    public Reference(string attrName, string attrValue, IDynControlGroup group)
    {
      Name = attrName;
      Value = attrValue;
      Group = group;
    }

    public override bool Equals(object obj)
    {
      // Control and Group are compared by reference, so equal references must point to the same
      // control or group instances.
      return obj is Reference &&
             ((obj as Reference).Name == Name &&
              (obj as Reference).Value == Value &&
              (obj as Reference).Group == Group &&
              (obj as Reference).Control == Control);
    }

    public override int GetHashCode()
    {
      // A missing Control or Group adds 0 to the hash, which keeps it consistent with Equals
      // treating two nulls as equal.
      int ctrl = Control == null ? 0 : Control.GetHashCode();
      ctrl  += Group == null ? 0 : Group.GetHashCode();
      
      return Name.GetHashCode() + Value.GetHashCode() + ctrl ;
    }
  }
}

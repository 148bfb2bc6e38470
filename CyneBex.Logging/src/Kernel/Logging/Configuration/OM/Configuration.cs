using System;
using System.Xml.Serialization;
namespace CyneBex.Kernel.Logging.Configuration.OM {
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
  public class configuration {
    
    private logtarget[] logtargetField;
    
    [System.Xml.Serialization.XmlElementAttribute("logtarget")]
    public logtarget[] logtarget {
      get {
        return this.logtargetField;
      }
      set {
        this.logtargetField = value;
      }
    }
  }
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
  public class logtarget {
    
    private attribute[] attributeField;
    
    private string nameField;
    
    private string classField;
    
    [System.Xml.Serialization.XmlElementAttribute("attribute")]
    public attribute[] attribute {
      get {
        return this.attributeField;
      }
      set {
        this.attributeField = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string name {
      get {
        return this.nameField;
      }
      set {
        this.nameField = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string @class {
      get {
        return this.classField;
      }
      set {
        this.classField = value;
      }
    }
  }
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
  public class attribute {
    
    private string nameField;
    
    private string valueField;
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string name {
      get {
        return this.nameField;
      }
      set {
        this.nameField = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string value {
      get {
        return this.valueField;
      }
      set {
        this.valueField = value;
      }
    }
  }
}

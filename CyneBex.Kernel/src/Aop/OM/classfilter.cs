#pragma warning disable 1591

namespace CyneBex.Kernel.Aop.OM {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("class-filter", Namespace="", IsNullable=false)]
    public class classfilter {
        
        private string classpatternField;
        
        private string assemblyversionField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("class-pattern")]
        public string classpattern {
            get {
                return this.classpatternField;
            }
            set {
                this.classpatternField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("assembly-version")]
        public string assemblyversion {
            get {
                return this.assemblyversionField;
            }
            set {
                this.assemblyversionField = value;
            }
        }
    }
}

#pragma warning restore 1591

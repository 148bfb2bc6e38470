#pragma warning disable 1591

namespace CyneBex.Kernel.Aop.OM {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("method-filter", Namespace="", IsNullable=false)]
    public class methodfilter {
        
        private string methodpatternField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("method-pattern")]
        public string methodpattern {
            get {
                return this.methodpatternField;
            }
            set {
                this.methodpatternField = value;
            }
        }
    }
}

#pragma warning restore 1591

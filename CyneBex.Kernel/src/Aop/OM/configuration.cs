#pragma warning disable 1591

namespace CyneBex.Kernel.Aop.OM {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class configuration {
        
        private interceptor[] interceptorField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("interceptor")]
        public interceptor[] interceptor {
            get {
                return this.interceptorField;
            }
            set {
                this.interceptorField = value;
            }
        }
    }
}

#pragma warning restore 1591

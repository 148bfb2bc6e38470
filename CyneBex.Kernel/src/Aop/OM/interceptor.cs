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
    public class interceptor {
        
        private classfilter[] classfiltersField;
        
        private methodfilter[] methodfiltersField;
        
        private string nameField;
        
        private string classField;
        
        private string assemblyversionField;
        
        private bool searchkernelscopeField;
        
        private bool searchkernelscopeFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("class-filters", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("class-filter", IsNullable=false)]
        public classfilter[] classfilters {
            get {
                return this.classfiltersField;
            }
            set {
                this.classfiltersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("method-filters", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("method-filter", IsNullable=false)]
        public methodfilter[] methodfilters {
            get {
                return this.methodfiltersField;
            }
            set {
                this.methodfiltersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string @class {
            get {
                return this.classField;
            }
            set {
                this.classField = value;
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("search-kernel-scope")]
        public bool searchkernelscope {
            get {
                return this.searchkernelscopeField;
            }
            set {
                this.searchkernelscopeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool searchkernelscopeSpecified {
            get {
                return this.searchkernelscopeFieldSpecified;
            }
            set {
                this.searchkernelscopeFieldSpecified = value;
            }
        }
    }
}

#pragma warning restore 1591

using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Diagnostics;
using System.ComponentModel;
using Microsoft.Win32;
using System.CodeDom.Compiler;

using CyneBex.Resources;

namespace CyneBex.Updater.OM
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute("compatible-versions", Namespace = "", IsNullable = false)]
    public partial class compatibleversions
    {

        private string[] versionField;

        [System.Xml.Serialization.XmlElementAttribute("version", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class mirrors
    {

        private string[] urlField;

        [System.Xml.Serialization.XmlElementAttribute("url", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] url
        {
            get
            {
                return this.urlField;
            }
            set
            {
                this.urlField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute("update-pack", Namespace = "", IsNullable = false)]
    public partial class updatepack
    {

        private string[] mirrorsField;

        private string[] compatibleversionsField;

        private string versionField;

        private string nameField;

        [System.Xml.Serialization.XmlArrayItemAttribute("url", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public string[] mirrors
        {
            get
            {
                return this.mirrorsField;
            }
            set
            {
                this.mirrorsField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("version", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute("compatible-versions")]
        public string[] compatibleversions
        {
            get
            {
                return this.compatibleversionsField;
            }
            set
            {
                this.compatibleversionsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class update
    {

        private updatepack[] updatepackField;

        [System.Xml.Serialization.XmlElementAttribute("update-pack")]
        public updatepack[] updatepack
        {
            get
            {
                return this.updatepackField;
            }
            set
            {
                this.updatepackField = value;
            }
        }
    }
}

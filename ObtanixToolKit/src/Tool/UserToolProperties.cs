/*
 * Names a tool's properties file and supplies its path and the type "Tool" to the PropertiesFile
 * base through overrides.
 */
namespace Obtanix.ToolKit.Tool
{
    internal class UserToolProperties : PropertiesFile
    {
        private const string PropertiesType = "Tool";
        private const string PropertiesExtension = ".properties";

        private string _fileName;

        public UserToolProperties(string fileName)
        {
            this.FileName = fileName;
        }

        protected override string GetFilePath()
        {
            return this._fileName;
        }

        protected override string GetPropertiesType()
        {
            return PropertiesType;
        }

        public string FileName
        {
            get
            {
                return this._fileName;
            }

            set
            {
                // Every assignment, including the one in the constructor, appends the extension
                // and saves at once: "MyTool" becomes "MyTool.properties".
                this._fileName = value + PropertiesExtension;
                this.Save();
            }
        }
    }
}

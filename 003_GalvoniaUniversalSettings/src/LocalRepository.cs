using System;
using System.IO;
using System.Reflection;
using Galvonia.UniversalSettings.Interfaces;

namespace Galvonia.UniversalSettings
{
    /// <summary>
    /// Works out the full path of the XML settings file from company, product and scope.
    /// </summary>
    public class LocalRepository : ISettingsRepository
    {
        public Scope Scope { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// Default constructor. 
        /// </summary>
        /// <param name="i_Identifier">Identifier to be appended with product name. e.g "1.1" or "dev"</param>
        /// <param name="i_Scope">Store location Machine or User.</param>
        public LocalRepository(string i_Identifier = null, Scope i_Scope = Scope.User)
        {
            string productName;
            string companyName;
            // GetCallingAssembly reads company and product from the assembly that called this
            // constructor.
            ExtractInfoFromAssembly(Assembly.GetCallingAssembly(), i_Identifier, out productName, out companyName);
            BuildSettingsFilename(i_Scope, companyName, productName, "Settings.xml");
        }

        /// <summary>
        /// Initialize store with assembly.
        /// </summary>
        /// <param name="i_Assembly">Product assembly.</param>
        /// <param name="i_Identifier">Identifier to be appended with product name. e.g "1.1" or "dev"</param>
        /// <param name="i_Scope">Store location Machine or User.</param>
        public LocalRepository(Assembly i_Assembly, string i_Identifier = null, Scope i_Scope = Scope.User)
        {
            string productName;
            string companyName;
            ExtractInfoFromAssembly(i_Assembly, i_Identifier, out productName, out companyName);
            BuildSettingsFilename(i_Scope, companyName, productName, "Settings.xml");
        }

        /// <summary>
        /// Initialize store with assembly and product.
        /// </summary>
        /// <param name="i_Assembly">Product assembly.</param>
        /// <param name="i_ProductName">Product Name.</param>
        /// <param name="i_Identifier">Identifier to be appended with product name. e.g "1.1" or "dev"</param>
        /// <param name="i_Scope">Store location Machine or User.</param>
        public LocalRepository(Assembly i_Assembly,  string i_ProductName, string i_Identifier = null, Scope i_Scope = Scope.User)
        {
            string productName;
            string companyName;
            ExtractInfoFromAssembly(i_Assembly, i_Identifier, out productName, out companyName);
            // The product attribute is still read and checked, but the product name passed in is
            // used instead, with the identifier appended the same way.
            BuildSettingsFilename(i_Scope, companyName, string.IsNullOrEmpty(i_Identifier) ? i_ProductName : i_ProductName + " " + i_Identifier, "Settings.xml");
        }

        /// <summary>
        /// Initialize store with company and product.
        /// </summary>
        /// <param name="i_CompanyName">Company Name.</param>
        /// <param name="i_ProductName">Product Name.</param>
        /// <param name="i_Filename">Filename of Store.</param>
        /// <param name="i_Scope">Store location Machine or User.</param>
        public LocalRepository(string i_CompanyName, string i_ProductName, string i_Filename,
            Scope i_Scope = Scope.User)
        {
            // Company name is not checked here; null or empty leaves an empty folder segment in
            // the path.
            BuildSettingsFilename(i_Scope, i_CompanyName, i_ProductName, i_Filename);
        }

        /// <summary>
        /// Build Settings File name based on scope, company and product.
        /// </summary>
        /// <param name="i_Scope">Scope of store.</param>
        /// <param name="i_CompanyName">Company name.</param>
        /// <param name="i_ProductName">Product Name.</param>
        /// <param name="i_Filename">Store File Name.</param>
        private void BuildSettingsFilename(Scope i_Scope, string i_CompanyName, string i_ProductName, string i_Filename)
        {
            if (string.IsNullOrEmpty(i_ProductName))
                throw new Exception("ProductName cannot be null or empty");

            if (string.IsNullOrEmpty(i_Filename))
                throw new Exception("Filename cannot be null or empty");

            Scope = i_Scope;
            FileName = i_Filename;
            // A rooted file name is used unchanged and Scope is ignored.
            if (!Path.IsPathRooted(FileName))
            {
                // Stays empty for Family, so the path ends up relative to the working directory.
                string folderPath = string.Empty;
                switch (i_Scope)
                {
                    case Scope.Machine:
                        folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        break;

                    case Scope.User:
                        folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        break;
                }
                // Example: company "Acme", product "Tool 1.1", file "Settings.xml" under User
                // gives LocalApplicationData\Acme\Tool 1.1\Settings.xml.
                FileName = Path.Combine(folderPath, string.Format(@"{0}\{1}\{2}", i_CompanyName, i_ProductName,
                    FileName));
            }
        }

        /// <summary>
        /// Extract attribute information from asembly.
        /// </summary>
        /// <param name="i_Assembly">Assembly to extract info from.</param>
        /// <param name="i_Identifier">Identifier to be appended with product name. e.g "1.1" or "dev"</param>
        /// <param name="i_Product">Product Name.</param>
        /// <param name="i_Company">Company Name.</param>
        private static void ExtractInfoFromAssembly(Assembly i_Assembly, string i_Identifier, out string i_Product, out string i_Company)
        {
            // Throws NullReferenceException when the assembly lacks the attribute, before the
            // checks below run.
            i_Company = ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(i_Assembly, typeof(AssemblyCompanyAttribute), false)).Company;
            i_Product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(i_Assembly, typeof(AssemblyProductAttribute), false)).Product;

            if (string.IsNullOrEmpty(i_Company))
                throw new Exception(string.Format("Company name not set in AssemblyInfo.cs in assembly:{0}", i_Assembly.FullName));

            if (string.IsNullOrEmpty(i_Product))
                throw new Exception(string.Format("Product name not set in AssemblyInfo.cs in assembly:{0}", i_Assembly.FullName));

            // Example: product "Tool" with identifier "dev" becomes "Tool dev", giving a separate
            // folder per identifier.
            if (!string.IsNullOrEmpty(i_Identifier))
                i_Product = i_Product + " " + i_Identifier;
        }
    }
}

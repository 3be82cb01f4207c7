namespace SelreRa.Properties {
    /// <summary>
    ///   Класс ресурсов со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelreRa.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AuthoritiesBlockTemplate {
            get {
                return ResourceManager.GetString("AuthoritiesBlockTemplate", resourceCulture);
            }
        }
        
        internal static string CrypoNetUtils_ExecuteInstallCertAndCrt {
            get {
                return ResourceManager.GetString("CrypoNetUtils_ExecuteInstallCertAndCrt", resourceCulture);
            }
        }
        
        internal static string CrypoNetUtils_NotExistCert {
            get {
                return ResourceManager.GetString("CrypoNetUtils_NotExistCert", resourceCulture);
            }
        }
        
        internal static string CryptoApi_CryptoApi_BadCert {
            get {
                return ResourceManager.GetString("CryptoApi_CryptoApi_BadCert", resourceCulture);
            }
        }
        
        internal static string CryptoApi_CryptoApi_BadGost {
            get {
                return ResourceManager.GetString("CryptoApi_CryptoApi_BadGost", resourceCulture);
            }
        }
        
        internal static string CryptoApi_CryptoApi_CantCipher {
            get {
                return ResourceManager.GetString("CryptoApi_CryptoApi_CantCipher", resourceCulture);
            }
        }
        
        internal static string CryptoApi_CryptoApi_CantSign {
            get {
                return ResourceManager.GetString("CryptoApi_CryptoApi_CantSign", resourceCulture);
            }
        }
        
        internal static string CryptoApi_PluginTitle {
            get {
                return ResourceManager.GetString("CryptoApi_PluginTitle", resourceCulture);
            }
        }
        
        internal static string CryptoBase_Verify_ErrorOnCheck {
            get {
                return ResourceManager.GetString("CryptoBase_Verify_ErrorOnCheck", resourceCulture);
            }
        }
        
        internal static string CryptoBase_Verify_ErrorOnCheckKey {
            get {
                return ResourceManager.GetString("CryptoBase_Verify_ErrorOnCheckKey", resourceCulture);
            }
        }
        
        internal static string CryptoBase_Verify_UnknownError {
            get {
                return ResourceManager.GetString("CryptoBase_Verify_UnknownError", resourceCulture);
            }
        }
        
        internal static string SelreRaSigner_GetCurrentCertificate_CertNotFound {
            get {
                return ResourceManager.GetString("SelreRaSigner_GetCurrentCertificate_CertNotFound", resourceCulture);
            }
        }
        
        internal static string SelreRaSigner_GetCurrentCertificate_ChooseCertError {
            get {
                return ResourceManager.GetString("SelreRaSigner_GetCurrentCertificate_ChooseCertError", resourceCulture);
            }
        }
        
        internal static string SelreRaSigner_GetCurrentCertificate_DefultCertNotFound {
            get {
                return ResourceManager.GetString("SelreRaSigner_GetCurrentCertificate_DefultCertNotFound", resourceCulture);
            }
        }
        
        internal static string EncryptForm_SetElementsText_Cancel {
            get {
                return ResourceManager.GetString("EncryptForm_SetElementsText_Cancel", resourceCulture);
            }
        }
        
        internal static string EncryptForm_SetElementsText_ContentDescription {
            get {
                return ResourceManager.GetString("EncryptForm_SetElementsText_ContentDescription", resourceCulture);
            }
        }
        
        internal static string EncryptForm_SetElementsText_Encrypt {
            get {
                return ResourceManager.GetString("EncryptForm_SetElementsText_Encrypt", resourceCulture);
            }
        }
        
        internal static string EncryptForm_SetElementsText_FileExtension {
            get {
                return ResourceManager.GetString("EncryptForm_SetElementsText_FileExtension", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap stock_certificate_7269 {
            get {
                object obj = ResourceManager.GetObject("stock_certificate_7269", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string VerifyForm_ArchiveCreated_Path {
            get {
                return ResourceManager.GetString("VerifyForm_ArchiveCreated_Path", resourceCulture);
            }
        }
        
        internal static string VerifyForm_CantCreatePCS {
            get {
                return ResourceManager.GetString("VerifyForm_CantCreatePCS", resourceCulture);
            }
        }
        
        internal static string VerifyForm_PackageConflictSituations {
            get {
                return ResourceManager.GetString("VerifyForm_PackageConflictSituations", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap zT2uJ79UJfc {
            get {
                object obj = ResourceManager.GetObject("zT2uJ79UJfc", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}

namespace SyncPlugin.Wizards
{
    /// <summary>
    /// Field keys used on the certificate application forms. The values are matched exactly and are
    /// case-sensitive, so renaming one breaks the field lookup.
    /// </summary>
    public static class SkziDocumentConst
    {
        public const string NumberDoc = "numberDoc";
        public const string AppSkzi = "appSKZI";
        public const string CaHeadName = "certAuthorityHeadName";
        public const string CertExtensions = "certExtensions";
        public const string Uid = "uid";
        public const string UserCode = "userCode";
        /// <summary>
        /// Holds the surname only.
        /// </summary>
        public const string Sn = "sn"; // ФАМИЛИЯ
        /// <summary>
        /// Holds the first name and patronymic together.
        /// </summary>
        public const string GivenName = "givenName"; // ИМЯ ОТЧЕСТВО
        public const string Company = "company";
        public const string Department = "department";
        public const string Title = "title";
        /// <summary>
        /// Keys this field to the check that SnilsFieldValidation performs.
        /// </summary>
        public const string Snils = "snils";
        public const string Email = "email";
        public const string BusinessCard = "businessCard";
        public const string UnstructuredName = "unstructuredName";
        /// <summary>
        /// Country; the short key follows the LDAP attribute name.
        /// </summary>
        public const string C = "c"; // страна
        /// <summary>
        /// Region, following the LDAP attribute name.
        /// </summary>
        public const string St = "st"; // область
        /// <summary>
        /// City, following the LDAP attribute name.
        /// </summary>
        public const string L = "l"; // город
        public const string Street = "street";
        public const string InnOrganization = "innOrganization";
        public const string OgrnOrganization = "ogrnOrganization";
        public const string Cid = "cid";
        public const string ModelPc = "modelPC";
        public const string SerialPc = "serialPC";
        public const string InventoryPc = "inventoryPC";
        public const string PostalAddress = "postalAddress";
        public const string DisplayName = "displayName";
        public const string DateDoc = "dateDoc";
        public const string Reason = "reason";
        public const string DirectorDepartmentName = "directorDepartmentName";
        /// <summary>
        /// The constant name is shortened, but the key string is spelled out in full.
        /// </summary>
        public const string DirectorDepartApprovalDate = "directorDepartmentApprovalDate";
        public const string DirectorCompanyName = "directorCompanyName";
        public const string DirectorCompanyApprovalDate = "directorCompanyApprovalDate";
        public const string DirectorOziName = "directorOZIName";
        public const string DirectorOziApprovalDate = "directorOZIApprovalDate";
        public const string BossName = "bossName";
    }
}

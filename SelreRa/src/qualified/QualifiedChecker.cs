using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using log4net;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using X509Certificate = System.Security.Cryptography.X509Certificates.X509Certificate;
using X509Extension = System.Security.Cryptography.X509Certificates.X509Extension;

namespace SelreRa.qualified
{
	/// <summary>
    /// Класс, используемый для проверки сертификата на соответствие требованиям к квалифицированным сертификатам
    /// </summary>
    public static class QualifiedChecker
	{
		//Конфигурация
		private static readonly QualifiedConfig QualifiedConfig = new QualifiedConfig();

		//Алгоритмы
		public static readonly string[] AlgorithmIdentifiers = {
			"1.2.643.2.2.19",
			"1.2.643.2.2.3",
			"1.2.643.2.2.9",
			"1.2.643.2.2.96",
			"1.2.643.2.2.98",
			"1.2.643.7.1.1.1.1",
			"1.2.643.7.1.1.1.2",
			"1.2.643.7.1.1.2.2",
			"1.2.643.7.1.1.2.3",
			"1.2.643.7.1.1.3.2",
			"1.2.643.7.1.1.3.3"
		};

		private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));

		internal static object CheckQualifedCertificate(X509Certificate2 certificate,X509Chain chain, QualifiedMode checkMode)
		{
            Log.InfoFormat("Проверка сертификата с серийным номером {0}", certificate.SerialNumber);
			dynamic result = SelreRaChecker.GetJsonVerifyResult();
			// The exception list is consulted only for certificates that are not user
			// certificates, so an end-entity certificate is never skipped even if its serial
			// number is listed. The early return gives result 0 with code "-1", bypassing the
			// error-code scan at the end.
			if (!IsUserCert(certificate) && QualifiedConfig.IsIgnoredCertificate(certificate.SerialNumber))
			{
				Log.WarnFormat("Сертификат #{0} внесен в исключения. Проверка данного сертификата на соответствие требованиям к квалифицированным сертификатам не проводится", certificate.SerialNumber);
				result.result = 0;
				result.errors.Add(SelreRaChecker.GetJsonError("-1",
					"Сертификат #" + certificate.SerialNumber +
					" внесен в исключения. Проверка данного сертификата на соответствие требованиям к квалифицированным сертификатам не проводится"));
				return result;
			}
			if (checkMode != QualifiedMode.NoCheck  && chain != null)
			{
				var subject = chain.ChainElements[0].Certificate.Subject;
				Log.DebugFormat("Количество сертификатов в цепочке: {0}", chain.ChainElements.Count);
				// With a single-element chain, a self-issued certificate (subject equal to issuer
				// by ordinal comparison) serves as its own CA certificate. Otherwise no CA
				// certificate is available and the TSL check below records error "03".
				X509Certificate2 caCertificate = chain.ChainElements.Count > 1 ? chain.ChainElements[1].Certificate : (string.CompareOrdinal(certificate.SubjectName.Name, certificate.IssuerName.Name) == 0 ? certificate : null);
				if (caCertificate != null)
				{
					// An exempted CA certificate yields code "2", which the final scan treats as
					// non-fatal, so the check can still pass.
					if (QualifiedConfig.IsIgnoredCertificate(caCertificate.SerialNumber))
					{
						Log.WarnFormat(
							"Сертификат УЦ, издавшего сертификат #{0} внесен в исключения (проверка выдачи сертификата пользователя УЦ, включенным в реестр аккредитованных УЦ Минкомсвязи не проводится)",
							certificate.SerialNumber);
						result.result = 0;
						result.errors.Add(SelreRaChecker.GetJsonError("2",
							string.Format(
								"Сертификат УЦ, издавшего сертификат #{0} внесен в исключения (проверка выдачи сертификата пользователя УЦ, включенным в реестр аккредитованных УЦ Минкомсвязи не проводится)",
								certificate.SerialNumber)));
					}
					else
					{
						TslList.CurrentTslList.CheckCaCertificate(caCertificate, result.errors);
					}
				}
				else
				{
					var error = new CheckError(CheckCategory.Fsb, CheckType.Tsl, ObjectType.Unknown, "03",
						$"Сертификат УЦ для {subject} не найден в хранилище сертификатов (цепочка сертификатов содержит менее 2 элементов)");
                    Log.Error(error.ToString());
					result.errors.Add(SelreRaChecker.GetJsonError(error));
				}
			}

			if (checkMode != QualifiedMode.NoCheck)
			{
				//проверка сертификата
				CheckCertificateFields(certificate, result.errors);
				var verify = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate);

				CheckName(verify.IssuerDN, result.errors, ObjectType.Issuer, checkMode);
				CheckName(verify.SubjectDN, result.errors, ObjectType.Subject, checkMode);
				CheckExtensions(certificate, checkMode, result.errors);
			}

			//если есть ошибка, код которой не начинается с '2', то возвращаем -1
			foreach (var item in result.errors)
			{
				// Only codes whose first character is '2' are tolerated. Any other code, including
				// every error from the field, name and extension checks, makes the result -1 at
				// the first such entry.
				if (((string)item.error_code)[0] != '2')
				{
					result.result = -1;
					Log.Info("Проверка квалифицированной ЭП не пройдена");
					return result;
				}
			}

			// Reached only when the error list is empty or every code starts with '2'.
			result.result = 0;
			Log.Info("Проверка квалифицированной ЭП пройдена успешно");
			return result;
		}

        /// <summary>
        /// A certificate counts as a user certificate unless it has a Basic Constraints extension
        /// with the CA flag set. A missing extension or any exception while reading it also means
        /// "user".
        /// </summary>
        private static bool IsUserCert(X509Certificate2 certificate)
        {
            try
            {
                if (certificate.Extensions.Cast<X509Extension>().FirstOrDefault(@extension => @extension.Oid.Value == X509Extensions.BasicConstraints.Id) is X509BasicConstraintsExtension ext)
                    return !ext.CertificateAuthority;
            }
            catch (Exception)
            {
            }

            return true;
        }
        /// <summary>
        ///     Проверка полей сертификата
        /// </summary>
        /// <param name="certificate"></param>
        /// <param name="errorsList"></param>
        private static void CheckCertificateFields(X509Certificate2 certificate, JArray errorsList)
        {
            Log.Info("Проверка полей сертификата");
            // The BouncyCastle view is used only to report the signature algorithm OID in
            // messages. The GOST decision itself comes from IsGostCertificate.
            var infoBc = DotNetUtilities.FromX509Certificate(certificate);
            var s = infoBc.SigAlgOid;
            var error = new CheckError(CheckCategory.Fsb, CheckType.Field, ObjectType.Unknown, "01", "");
			if (!SelreRa.utils.SelreRaUtils.IsGostCertificate(certificate))
			{
				error.Text = $"Алгоритм ({s}) не соответствует требованиям";
                Log.InfoFormat("Код ошибки {0}. {1}", error.GetErrorCode(), error);
				errorsList.Add(SelreRaChecker.GetJsonError(error));
			}
			else
            {
				Log.InfoFormat("Алгоритм ({0}) соответствует требованиям", s);
			}

            
            if (certificate.Version != 3)
            {
				// The same error object is reused, so the code changes from "01" to "02" only
				// after the algorithm error, if any, has already been serialized.
				error.Code = "02";
				error.Text = "Поле version имеет значение, отличное от 3";
                errorsList.Add(SelreRaChecker.GetJsonError(error));
                Log.InfoFormat("Код ошибки {0}. {1}", error.GetErrorCode(), error);
            }
        }

        /// <summary>
        /// Производит проверку значения поля (INN, OGRN, SNILS, etc).
        /// </summary>
        /// <param name="dn">Проверяемое поле.</param>
        /// <param name="errorsList">Массив ошибок.</param>
        /// <param name="objectType">Тип объекта проверки.</param>
		/// <param name="checkMode">Условия.</param>
        internal static void CheckName(X509Name dn, JArray errorsList, ObjectType objectType, QualifiedMode checkMode)
		{
			// Remains AnyLegalStatus only on paths that return before the config checks run, so
			// every config check sees either Legal or Individual.
			LegalStatus legalStatus = LegalStatus.AnyLegalStatus;

			var error = new CheckError(CheckCategory.Fsb, CheckType.Name, objectType, "01","");

			var result = CheckSumReturn.Ok;
			var value = GetNameField(dn, "1.2.643.3.131.1.1");
			var valueLe = GetNameField(dn, "1.2.643.100.4");

            // The text is set here but recorded only by the combined condition further down. This
            // lets the later branches overwrite it and return first.
            if (string.IsNullOrWhiteSpace(value) && string.IsNullOrWhiteSpace(valueLe))
            {
                error.Text = "ОШИБКА. Невозможно определить статус (юридическое/физическое лицо) : не обнаружено поле ИНН (INN или INNLE). Дальнейшая проверка сертификата невозможна";
            }
            if (!string.IsNullOrWhiteSpace(value))
			{
                // INN (1.2.643.3.131.1.1) must be exactly 12 digits; -1 as the second size never
                // matches a length. Only length and digits are checked here, not the checksum.
                result = CheckAvailable(value, 12, -1);
                if (result == CheckSumReturn.Ok)
				{
					legalStatus = IsLegalEntityInn(value);
				}
				else
				{
					error.Text = "ОШИБКА. Невозможно определить статус (юридическое/физическое лицо) : " + CheckSumReturnToStr(result, "ИНН", "1.2.643.3.131.1.1");
					errorsList.Add(SelreRaChecker.GetJsonError(error));
                    Log.WarnFormat("Код ошибки {0}. {1}", error.GetErrorCode(), error);
					return;
				}

			}
			// When both fields are valid, INNLE is evaluated second, so its status wins. A valid
			// INNLE always means a legal entity.
			if (!string.IsNullOrWhiteSpace(valueLe))
			{
				result = CheckAvailable(valueLe, 10,-1);
				if (result == CheckSumReturn.Ok)
				{
					legalStatus = LegalStatus.Legal;
				}
				else
				{
					error.Text = "ОШИБКА. Невозможно определить статус (юридическое/физическое лицо) : " + CheckSumReturnToStr(result, "ИНН LE", "1.2.643.100.4");
					errorsList.Add(SelreRaChecker.GetJsonError(error));
                    Log.WarnFormat("Код ошибки {0}. {1}", error.GetErrorCode(), error);
                    return;
				}

			}

			// Either no INN field was found (the text from above is used) or a failure slipped
			// through. Both stop before the configured checks.
			if ((string.IsNullOrWhiteSpace(value) && string.IsNullOrWhiteSpace(valueLe))||(result != CheckSumReturn.Ok))
			{
				errorsList.Add(SelreRaChecker.GetJsonError(error));
                Log.WarnFormat("Код ошибки {0}. {1}", error.GetErrorCode(), error);
				return;
			}

			Log.InfoFormat("Проверка имени {0} осуществляется {1}", NameOwner(objectType), Check.LegalStatusToString(legalStatus));
            var checks = QualifiedConfig.GetChecks();
			foreach (var checkItem in checks)
			{
				string joid = checkItem.Key;
				var name = SelreRaOids.OidToString(joid);
				// Reuses the outer variable, so the checksum block after the inner loop sees the
				// value of the current field, not the INN read earlier.
				value = GetNameField(dn, joid);
				Log.InfoFormat("Проверка поля {0} имени {1}", name, NameOwner(objectType));
				foreach (var check in checks[joid])
				{
                    // A check applies only when its category ordinal is not greater than the mode
                    // ordinal, so a wider mode includes the checks of the narrower ones.
                    if ((int)check.GetCategory() > (int)checkMode)
					{
						Log.Info(String.Format("{0} проигнорирована - неподходящий тип проверки", check.ToShortString()));
						continue;
					}
					// Object type and legal status are bit flags. A check runs only if its mask
					// shares at least one bit with the current object and status.
					if (((int)check.GetObjectType() & (int)objectType) <= 0)
					{
                        Log.Info(String.Format("{0} проигнорирована - неподходящий тип объекта", check.ToShortString()));
						continue;
					}
					if (((int) check.GetLegalStatus() & (int) legalStatus) <= 0)
					{
                        Log.Info(String.Format("{0} проигнорирована - неподходящий статус юридического лица", check.ToShortString()));
                        continue;
					}
                    Log.DebugFormat("Выполняется проверка : {0}", check);
                    // A fresh error per check, with the field-name prefix to which the outcome
                    // text is appended.
                    error = new CheckError(check, objectType, "поле " + name + " - ");
					bool hasError = false;
                    switch (check.GetKind())
					{
						case CheckKind.FieldRequired:
							{
								hasError = String.IsNullOrWhiteSpace(value);
                                 error.Text +=
                                (hasError ? Check.ErrorTypeToString(check.GetErrorType()) : "УСПЕХ") +
                                " (поле " + (hasError ? "не " : "") + "найдено)";
							}
							break;
						case CheckKind.FieldLength:
							if (!String.IsNullOrWhiteSpace(value))
							{
								// A length above the configured limit is an error; a shorter value
								// passes. A missing value is noted in the text but is not an error
								// for this kind.
								hasError = value.Length > check.GetIntValue();
								error.Text +=
									(hasError ? Check.ErrorTypeToString(check.GetErrorType()) : "УСПЕХ") +
									" (длина поля " + value.Length + "|" + check.GetIntValue() + ")";
							}
							else
							{
								error.Text += " не найдено";
							}
							break;
						case CheckKind.FieldFormat:
							if (!String.IsNullOrWhiteSpace(value))
							{
								// Regex.Match finds the pattern anywhere in the value unless the
								// configured pattern anchors itself with ^ and $.
								hasError = !Regex.Match(value, check.GetStringValue()).Success;
								error.Text +=
									(hasError ? Check.ErrorTypeToString(check.GetErrorType()) : "УСПЕХ") +
									" (значение: '" + value + "'; формат: " + check.GetStringValue() + ")";
							}
							else
							{
								error.Text += " не найдено";
							}
							break;
                        case CheckKind.UnknownCheckKind:
                            Log.WarnFormat("Проверка поля {0} {1} : неизвестный тип проверки", NameOwner(objectType), name);
                            break;
						default:
							break;
					}

					if (hasError)
					{
						errorsList.Add(SelreRaChecker.GetJsonError(error));
                        Log.WarnFormat("Код ошибки {0}. {1}", error.GetErrorCode(), error); 
                    }
					else
					{
						Log.Info(error);
					}
				}

                // Checksum validation runs only in MinKom mode and only on non-empty values. The
                // result is always logged, but only WrongSum is added as an error; wrong length or
                // non-digit characters are logged only.
                if (!String.IsNullOrWhiteSpace(value) && checkMode == QualifiedMode.MinKom)
                {
                    CheckSumReturn result01=CheckSumReturn.Ok;
                    string fieldname="";

                    // OGRN and OGRNIP share one routine, which accepts either 13 or 15 digits
                    // regardless of which field the value came from.
                    if (joid.Equals("1.2.643.100.1"))
                    {
                        result01 = CheckOgrn(value);
                        fieldname = "ОГРН";
                    }
                    else if (joid.Equals("1.2.643.100.5"))
                    {
                        result01 = CheckOgrn(value);
                        fieldname = "ОГРНИП";
                    }
                    else if (joid.Equals("1.2.643.100.3"))
                    {
                        result01 = CheckSnils(value);
                        fieldname = "СНИЛС";
                    }
                    else if (joid.Equals("1.2.643.3.131.1.1"))
                    {
                        result01 = CheckInn(value);
                        fieldname = "ИНН";
                    }

                    // An empty field name means the OID has no checksum rule, so nothing is
                    // logged.
                    if (!string.IsNullOrWhiteSpace(fieldname))
                    {
                        var err = new CheckError(CheckCategory.Mincom, CheckType.Name, objectType, "04",CheckSumReturnToStr(result01, fieldname, joid));
                        Log.Info(err);
                        if (result01 == CheckSumReturn.WrongSum)
                        {
                            errorsList.Add(SelreRaChecker.GetJsonError(err));
                        }
                    }
                }
            
			}
	    }
        /// <summary>
        /// метод, возвращающий строковое представление значения объекта X509Name с заданным OID
        /// </summary>
        /// <param name="dn">объект X509Name</param>
        /// <param name="identifier">OID</param>
        /// <returns>строка со значением OID (null, если идентификатора нет или произошла ошибка)</returns>
        private static String GetNameField(X509Name dn, String identifier)
        {
            IList list = null;
            try
            {
                // Only the first value is returned when a name contains the OID more than once. A
                // malformed OID string is logged and treated as absent.
                list = dn.GetValueList(new DerObjectIdentifier(identifier));
            }
            catch (Exception e)
            {
                if (!string.IsNullOrWhiteSpace(identifier))
                {   
                    Log.ErrorFormat("Ошибка при получении имени поля. Обрабатываемое значение:{0}", identifier);
                    Log.Error(e);
                }
                else
                {
                    Log.ErrorFormat("Ошибка при получении имени поля. Обрабатываемое значение пустое");
                    Log.Error(e);
                }

            }
            if ((list == null) || (list.Count == 0))
            {
                return null;
            }
            return list[0].ToString();
        }
        /// <summary>
        /// метод, определяющий принадлежность объекта даных X509Name (полей Subject и Issuer) сертификата пользователю или издателю
        /// </summary>
        /// <param name="objectType">Тип объекта (Issuer - издатель, иначе - владелец)</param>
        /// <returns>Подсказку о принадлежности (субъект или издатель)</returns>
        public static String NameOwner(ObjectType objectType)
        {
            return objectType == ObjectType.Issuer ? "издателя" : "владельца";
        }
        /// <summary>
        /// Производит проверку значения расширения сертификата.
        /// </summary>
        /// <param name="certificate">Объект, соответствующий X509 сертификату.</param>
        /// <param name="checkMode">Признак использования расширенной проверки.</param>
        /// <param name="errorsList">Массив ошибок.</param>
        private static void CheckExtensions(X509Certificate2 certificate, QualifiedMode checkMode, JArray errorsList)
		{
			Log.Info("Проверка расширений");
			//{оид расширения, категория проверки}
			Dictionary<String, CheckCategory> checks = new Dictionary<string, CheckCategory>
			{
				{CryptoProOids.IssuerSignTool.ToString(), CheckCategory.Fsb},
				{X509Extensions.KeyUsage.Id, CheckCategory.Fsb},
				{X509Extensions.AuthorityKeyIdentifier.Id, CheckCategory.Fsb},
				{X509Extensions.CertificatePolicies.Id, CheckCategory.Fsb}
			};
			// The extra extensions apply only in MinKom mode. Dictionary keys must stay unique, or
			// Add throws.
			if (checkMode == QualifiedMode.MinKom)
			{
				checks.Add(X509Extensions.ExtendedKeyUsage.Id, CheckCategory.Mincom);
                checks.Add(X509Extensions.CrlDistributionPoints.Id, CheckCategory.Mincom);
                checks.Add(CryptoProOids.SubjectSignTool.ToString(), CheckCategory.Mincom);	
			}

            foreach (var joid in checks.Keys)
			{
				var name = SelreRaOids.OidToString(joid);
				Log.InfoFormat("Проверка расширения {0}", name);
				bool exist = false;
				var severity = checks[joid] == CheckCategory.Mincom ? "ПРЕДУПРЕЖДЕНИЕ" : "ОШИБКА";
				var extensions = certificate.Extensions;
				var extEnum = extensions.GetEnumerator();
				while (extEnum.MoveNext())
				{
					X509Extension extension = extEnum.Current;
					// The loop stops at the first match, so exist stays true only for the
					// extension that was found. The extension is looked up by joid, which equals
					// its OID here.
					exist = joid.Equals(extension.Oid.Value);
					if (!exist) continue;
					// An empty extension is reported with code "01" but still counts as existing,
					// so no "not found" error follows.
					if (extension.RawData.Length == 0)
					{
						var noDataError = new CheckError(checks[extension.Oid.Value], CheckType.Extension,ObjectType.Unknown,
							"01",
							$"Расширение {extension.Oid.FriendlyName} ({extension.Oid.Value}) - {severity} (расширение не содержит данных)");
						errorsList.Add(SelreRaChecker.GetJsonError(noDataError));
						Log.InfoFormat("Код ошибки {0}. {1}", noDataError.GetErrorCode(), noDataError); 
						break;
					}
					Log.InfoFormat("Длина расширения \"{0}\"  составляет {1}  ", extension.Oid.FriendlyName,
									extension.RawData.Length);
					break;
				}
				var error = new CheckError(checks[joid], CheckType.Extension, ObjectType.Unknown, "00", "");
                if (!exist)
				{
					error.Text = $"Расширение {name} - {severity} (расширение не найдено)";
					errorsList.Add(SelreRaChecker.GetJsonError(error));
                    Log.InfoFormat("Код ошибки {0}. {1}", error.GetErrorCode(), error);
				}
				else
				{
					Log.InfoFormat("У сертификата есть расширение {0} ", name);
					if (joid.Equals(CryptoProOids.IssuerSignTool.ToString()))
					{
						Log.Info("Найдено расширение issuerSignTool, будет проведена дополнительная проверка");
						var issuerSignToolExtension = SelreRa.utils.SelreRaUtils.Get(certificate.Extensions, joid);
                        if (issuerSignToolExtension != null &&
							Asn1Sequence.GetInstance(Asn1Object.FromByteArray(issuerSignToolExtension.RawData)) is Asn1Sequence
								decoded)
						{
							List<String> newList = new List<string>();
                            newList.AddRange(decoded.Cast<object>().Select(item => item.ToString()));
							if (newList.Count == 0)
							{
								error.Code = "01";
								error.Text = $"Расширение {issuerSignToolExtension.Oid.FriendlyName} ({issuerSignToolExtension.Oid.Value}) - {severity} (расширение не содержит данных о полях)";
								errorsList.Add(SelreRaChecker.GetJsonError(error));
                                Log.InfoFormat("Код ошибки {0}. {1}", error.GetErrorCode(), error);
							}
							else
							{
								// Fields 0 to 3 of SignToolFields map positionally onto the
								// elements of the decoded sequence.
								for (int i = 0; i <= 3; i++)
								{
									CheckSignToolField(errorsList, newList, (SignToolFields) i, issuerSignToolExtension);
								}
							}
						}
					}

					if (joid.Equals(X509Extensions.CertificatePolicies.Id))
					{
						CheckPolicies(certificate, errorsList, joid);
					}
				}
			}
			Log.Info("Проверка расширений сертификата завершена.");
		}
        /// <summary>
        /// Производит проверку значения поля расширения issuerSignTool.
        /// </summary>
        /// <param name="errorsList">Массив ошибок.</param>
        /// <param name="valueList">Массив значений полей.</param>
        /// <param name="signToolField">Проверяемое поле.</param>
		/// <param name="x509Extension">Проверяемое расширение.</param>
        private static void CheckSignToolField(JArray errorsList, List<String> valueList, SignToolFields signToolField, X509Extension x509Extension)
		{
			// A field counts as missing when its string form is empty or whitespace.
			if (String.IsNullOrWhiteSpace(valueList[(int) signToolField]))
			{
				var err = new CheckError(CheckCategory.Fsb, CheckType.Extension,ObjectType.Unknown,
					"01",
					$"Расширение {x509Extension.Oid.FriendlyName} ({x509Extension.Oid.Value}) не содержит данных о поле {signToolField}");
					errorsList.Add(SelreRaChecker.GetJsonError(err));
                    Log.InfoFormat("Код ошибки {0}. {1}", err.GetErrorCode(), err);
				return;
			}
			Log.InfoFormat("Значение поля {0} не пустое", signToolField);
		}
        /// <summary>
        /// Производит проверку расширения сертификата с набором политик.
        /// </summary>
        /// <param name="certificate">Проверяемый сертификат.</param>
        /// <param name="errorsList">Массив ошибок.</param>
        /// <param name="testOid">ООИД проверяемого расширения.</param>
        private static void CheckPolicies(X509Certificate2 certificate, JArray errorsList,
			String testOid)
		{
			// Finding any one of these policy OIDs is enough; the int values are not read.
			var ExceptedPolicy = new Dictionary<String, int>
			{
				{"1.2.643.100.113.1", 0},
				{"1.2.643.100.113.2", 0},
				{"1.2.643.100.113.3", 0},
				{"1.2.643.100.113.4", 0},
				{"1.2.643.100.113.5", 0},
				{"1.2.643.100.113.6", 0}
			};
			bool isSetPolicyFound = false;
			Log.InfoFormat("У расширения {0} найдены политики", SelreRaOids.OidToString(X509Extensions.CertificatePolicies.Id));
			var ext = SelreRa.utils.SelreRaUtils.Get(certificate.Extensions, testOid);
			if (ext != null)
			{
				// Policies are scanned in order and the scan stops at the first listed OID, so
				// later policies are not logged.
				foreach (var policy in Asn1Sequence.GetInstance(Asn1Object.FromByteArray(ext.RawData)))
				{
					PolicyInformation obj = PolicyInformation.GetInstance(policy);
					if (!ExceptedPolicy.ContainsKey(obj.PolicyIdentifier.Id)) continue;
					isSetPolicyFound = true;
					Log.InfoFormat("Обнаружена политика {0}.", SelreRaOids.OidToString(obj.PolicyIdentifier.Id));
					break;
				}
			}
			if (!isSetPolicyFound)
			{
				var err = new CheckError(CheckCategory.Fsb, CheckType.Extension, ObjectType.Unknown, "03", "Требуемые политики сертификата не найдены");
				errorsList.Add(SelreRaChecker.GetJsonError(err));
                Log.InfoFormat("Код ошибки {0}. {1}", err.GetErrorCode(), err);
			}
			Log.Info("Проверка политик расширений сертификата завершена.");
		}
        /// <summary>
        /// Метод, проверяющий, является ли ИНН ИНН юридического лица:
        /// </summary>
        /// <param name="sInn">Обрабатываемое значение.</param>
        /// <returns>Статус "Физическое лицо" или "Юридическое лицо".</returns>
		private static LegalStatus IsLegalEntityInn(String sInn)
		{
			// A 12-character INN with a leading "00" is treated as a legal entity's 10-digit INN
			// padded with zeros. Everything else is treated as an individual.
			return sInn.StartsWith("00") ? LegalStatus.Legal : LegalStatus.Individual;
		}
        /// <summary>
        /// Производит первичную проверку номера.
        /// </summary>
        /// <param name="sValue">Обрабатываемое значение.</param>
        /// <param name="iSize1">Допустимое кол-во символов.</param>
        /// <param name="iSize2">Допустимое кол-во символов.</param>
        /// <returns>Код результата проверки.</returns>
        private static CheckSumReturn CheckAvailable(string sValue, int iSize1, int iSize2)
		{
            // Pass -1 as iSize2 when only one length is allowed. The length check runs before the
            // digit check, so "12a" with size 12 reports WrongLength.
            if (sValue.Length != iSize1 && sValue.Length != iSize2) return CheckSumReturn.WrongLength;
            return sValue.Any(t => !Char.IsDigit(t)) ? CheckSumReturn.WrongChar : CheckSumReturn.Ok;
        }
        /// <summary>
        /// Метод, трансформирующий результат проверки в строку.
        /// </summary>
        /// <param name="statusReturn">Код результата проверки.</param>
        /// <param name="sFieldName">Название поля.</param>
        /// <param name="sOid">Идентификатор поля.</param>
        /// <returns>Строка с описанием ошибки.</returns>
        private static string CheckSumReturnToStr(CheckSumReturn statusReturn, string sFieldName, string sOid)
		{
            String out_str = "поле " + sOid + " (" + sFieldName + ") - ";

			switch (statusReturn)
			{
				case CheckSumReturn.WrongLength:
					out_str += "ПРЕДУПРЕЖДЕНИЕ (неверная длина значения поля)";
					break;
                case CheckSumReturn.WrongChar:
                    out_str += "ПРЕДУПРЕЖДЕНИЕ (в значении найден нецифровой символ)";
					break;
				case CheckSumReturn.WrongSum:
					out_str += "ПРЕДУПРЕЖДЕНИЕ (некорректное контрольное число)";
					break;
				case CheckSumReturn.Ok:
                    out_str += "УСПЕХ (корректное контрольное число)";
					break;
			}
			return out_str;
		}

        public static void Load(string tslPath, string checkConfigPath)
		{
			TslList.CurrentTslList = new TslList();
			TslList.CurrentTslList.Load(tslPath);
			QualifiedConfig.Load(checkConfigPath);
		}
		public static void Unload()
        {
            QualifiedConfig.Unload();
        }

        /// <summary>
        /// Метод, проверяющий контрольное число ИНН.
        /// </summary>
        /// <param name="innString">Обрабатываемое значение ИНН.</param>
        /// <returns>Код результата проверки.</returns>
        public static CheckSumReturn CheckInn(string innString)
		{
			var avail = CheckAvailable(innString, 12, -1);
			if (avail != CheckSumReturn.Ok)
				return avail;
			if (IsLegalEntityInn(innString) == LegalStatus.Legal)
			{
				// Legal entity: weights 2,4,10,3,5,9,4,6,8 over digits 2–10, and the check digit
				// is at index 11. The mod 11 then mod 10 turns a remainder of 10 into 0.
				int sum = (2*CharToInt(innString[2]) + 4*CharToInt(innString[3]) + 10*CharToInt(innString[4]) +
				           3*CharToInt(innString[5]) + 5*CharToInt(innString[6]) + 9*CharToInt(innString[7]) +
				           4*CharToInt(innString[8]) + 6*CharToInt(innString[9]) + 8*CharToInt(innString[10]))%11%10;

				return (CharToInt(innString[11]) != sum ? CheckSumReturn.WrongSum : CheckSumReturn.Ok); //Контрольное число
			}
			else
			{
				// Individual: the first check digit (index 10) uses weights 7,2,4,10,3,5,9,4,6,8
				// over digits 0–9. The second (index 11) uses weights 3,7,2,4,10,3,5,9,4,6,8 over
				// digits 0–10, including the first check digit.
				int sum1 = (7*CharToInt(innString[0]) + 2*CharToInt(innString[1]) + 4*CharToInt(innString[2]) +
				            10*CharToInt(innString[3]) + 3*CharToInt(innString[4]) + 5*CharToInt(innString[5]) +
				            9*CharToInt(innString[6]) + 4*CharToInt(innString[7]) + 6*CharToInt(innString[8]) +
				            8*CharToInt(innString[9]))%11%10;
				int sum2 = (3*CharToInt(innString[0]) + 7*CharToInt(innString[1]) + 2*CharToInt(innString[2]) +
				            4*CharToInt(innString[3]) + 10*CharToInt(innString[4]) + 3*CharToInt(innString[5]) +
				            5*CharToInt(innString[6]) + 9*CharToInt(innString[7]) + 4*CharToInt(innString[8]) +
				            6*CharToInt(innString[9]) + 8*CharToInt(innString[10]))%11%10;


				return (
					CharToInt(innString[10]) != sum1 ||
					CharToInt(innString[11]) != sum2 ? CheckSumReturn.WrongSum : CheckSumReturn.Ok);
				//Контрольное число
			}
		}

        /// <summary>
        /// Метод, проверяющий контрольное число для ОГРН или ОГРНИП.
        /// </summary>
        /// <param name="ogrn">Обрабатываемое значение ОГРН/ОГРНИП.</param>
        /// <returns>Код результата проверки.</returns>
        public static CheckSumReturn CheckOgrn(string ogrn)
		{
			CheckSumReturn rc = CheckAvailable(ogrn, 13, 15);
			if (rc != CheckSumReturn.Ok) return rc;
			// Safe to parse because CheckAvailable has already ensured at most 15 digits.
			var value = long.Parse(ogrn);

			if (ogrn.Length == 13)
			{
				// value/10.0 keeps the last digit as a fraction below 1, so flooring the remainder
				// gives the first 12 digits mod 11. A remainder of 10 maps to 0.
				int tmpSum = (int)Math.Floor(((value / 10.0) % 11));
				int sum = tmpSum == 10 ? 0 : tmpSum; //Контрольное число
				return (CharToInt(ogrn[12]) != sum ? CheckSumReturn.WrongSum : CheckSumReturn.Ok);
			}
			else
			{
				// For a 15-digit OGRNIP the first 14 digits are taken mod 13, then mod 10 gives
				// the check digit.
				int sum = (int)Math.Floor(((value / 10.0) % 13)) % 10; //Контрольное число
				return CharToInt(ogrn[14]) != sum ? CheckSumReturn.WrongSum : CheckSumReturn.Ok;
			}
		}

        /// <summary>
        /// Метод, проверяющий контрольное число СНИЛС.
        /// </summary>
        /// <param name="snils">Обрабатываемое значение СНИЛС.</param>
        /// <returns>Код результата проверки.</returns>
        public static CheckSumReturn CheckSnils(string snils)
		{
			var avail = CheckAvailable(snils, 11, -1);
			if (avail != CheckSumReturn.Ok)
				return avail;
			// The last two digits form the check number, e.g. 112233445 gives
			// 9+8+14+12+15+12+12+8+5 = 95, so "11223344595" is Ok.
			int ckPoint = int.Parse(snils.Substring(9, 2));
			int crc = CharToInt(snils[0])*9 + CharToInt(snils[1])*8 + CharToInt(snils[2])*7 +
			          CharToInt(snils[3])*6 + CharToInt(snils[4])*5 + CharToInt(snils[5])*4 +
			          CharToInt(snils[6])*3 + CharToInt(snils[7])*2 + CharToInt(snils[8]);
			if (crc < 100 && crc == ckPoint)
				return CheckSumReturn.Ok;
			// Sums of 100 and 101 require check number 00. Above 101 the sum is reduced mod 101
			// first, and a remainder of 100 again means 00.
			if ((crc == 100 || crc == 101) && ckPoint == 0)
				return CheckSumReturn.Ok;
			if (crc > 101 && (crc%101 == ckPoint || (crc%101 == 100 && ckPoint == 0)))
				return CheckSumReturn.Ok;
			return CheckSumReturn.WrongSum;
		}

        private static int CharToInt(char ch)
        {
            // Assumes an ASCII digit; callers check IsDigit first through CheckAvailable.
            return ch - '0';
        }
		public static string GetCheckQualVerifyValue(int codeValue)
		{
			string value;
			// Unlisted mode values, including NoCheck, return the raw number as text.
			switch ((QualifiedMode)codeValue)
			{
				case QualifiedMode.Fsb:
					value = "В соответствии с рекомендациями 63-ФЗ + рекомендации приказа 795";
					break;
				case QualifiedMode.MinKom:
					value = "В соответствии с рекомендациями 63-ФЗ + рекомендации приказа 795 + рекомендации Минкомсвязи";
					break;
				default:
					value = codeValue.ToString();
					break;
			}
			return value;
		}
    }
}

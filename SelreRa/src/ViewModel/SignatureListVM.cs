/*
 * Builds a tree of signature rows from the signers of the model's SignedCms, then attaches
 * per-signature verification results taken from the model's JSON. Setting Model rebuilds the list.
 * Signers are numbered 1, 2, … and countersigners get dotted numbers such as 1.2 or 1.2.1.
 * ShowVerifyResult later matches the JSON entries to rows by those numbers. Changes are announced
 * through PropertyChanged so bound columns and counters refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using SelreRa.Annotations;
using SelreRa.Models;
using SelreRa.utils;
using SelreRa.View.TreeGrid;
using Newtonsoft.Json.Linq;
using log4net;

namespace SelreRa.ViewModel
{
    public class SignatureListVM : INotifyPropertyChanged
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));

        [CanBeNull]
        private SignatureVM _selectedSignature;
        protected ISignatureListModel _model;

        public TreeGridModel SignatureList { get; set; }

        public int CountSignatures
        {
            get
            {
                // Zero when no list exists, such as after a null model.
                return SignatureList?.Count ?? 0;
            }
        }

        public int CountCorrectSignatures
        {
            get
            {
                if (SignatureList == null) return 0;
                // A null SignatureStatus counts as not correct, the same as false.
                return SignatureList.Cast<SignatureVM>().Count(sign => (sign.SignatureStatus!=null && (bool)sign.SignatureStatus));
            }
        }

        public bool ShowResourceIdColumn
        {
            get
            {
                if (SignatureList == null) return false;
                // A resource column is worth showing only when some row has a ResourceId other
                // than the "-" placeholder.
                return SignatureList.Cast<SignatureVM>().Any(sign => sign.ResourceId!="-");
            }
        }

        public bool ShowCadesResultColumn {
            get
            {
                if (SignatureList == null) return false;
                return SignatureList.Cast<SignatureVM>().Any(sign => sign.CadesResult != null);
            }
        }

        [CanBeNull]
        public SignatureVM SelectedSignature
        {
            get { return _selectedSignature; }
            set
            {
                // Skipping equal values avoids a change notification when the same row is selected
                // again.
                if (Equals(value, _selectedSignature)) return;
                _selectedSignature = value;
                OnPropertyChanged();
            }
        }

        public bool SignaturesVerified { get; protected set; }

        public ISignatureListModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                // Results of a previous model never carry over: a new model always starts
                // unverified.
                SignaturesVerified = false;
                OnPropertyChanged("SignaturesVerified");
                if (_model == null)
                {
                    ClearModel();
                }
                else
                {
                    SignatureList = new TreeGridModel();
                   
                    // With no SignedCms, the list stays empty and no count notifications are
                    // raised.
                    if (_model?.SignedCms == null) return;

                    // When OnlyGost is set, signers that IsGostSigner rejects are left out before
                    // numbering, so numbers follow the filtered order.
                    var signersList = (_model.OnlyGost
                        ? (from signerInfo in _model.SignedCms.SignerInfos.Cast<SignerInfo>() where SelreRaUtils.IsGostSigner(signerInfo) select signerInfo).ToList()
                        : (from signerInfo in _model.SignedCms.SignerInfos.Cast<SignerInfo>() select signerInfo).ToList()
                        );

                    int signNumber = 1;
                    foreach (var item in signersList)
                    {
                        try
                        {
                            // If this throws, which includes a failure in any of its
                            // countersigners, the whole top-level row is dropped and only logged.
                            var signatureVm = CreateSignatureVm(item, signNumber.ToString());
                            SignatureList.Add(signatureVm);
                        }
                        catch (Exception e)
                        {
                            Log.Error(e);
                        }
                        // The counter still advances after a failure, so the next row keeps its
                        // place-based number, e.g. rows 1 and 3 when signer 2 fails.
                        signNumber++;
                    }
                    OnPropertyChanged("CountSignatures");
                    OnPropertyChanged("ShowResourceIdColumn");

                }
            }
        }

        private void ClearModel()
        {
            if (SignatureList != null)
            {
                try
                {
                    // Children are cleared before the list itself so nested countersigner rows are
                    // emptied too.
                    foreach (var item in SignatureList)
                    {
                        if (item.HasChildren)
                        {
                            item.Children.Clear();
                        }
                    }
                    SignatureList.Clear();
                    SignatureList = null;
                }

                catch (Exception)
                {
                }
            }
            // Reset on every clear so no row from the old model stays selected.
            SelectedSignature = null;
        }

        private SignatureVM CreateSignatureVm(SignerInfo item, string signNumber, bool isCoSign=false)
        {
            X509Certificate2 certificate = SelreRaParser.GetSignerInfoCert(item);
            // An empty string when there is no serial number; otherwise the pieces from Divider
            // with 8 are joined by single spaces.
            var sn = certificate.SerialNumber == null ? "" : string.Join(" ", SelreRaUtils.Divider(certificate.SerialNumber, 8));
            var signatureVm = new SignatureVM
            {
                Num = signNumber,
                SignDate = SelreRaParser.GetSignDate(item, Constants.CrDateF + Environment.NewLine + Constants.CrTimeF),
                Subject = certificate.SubjectName.Name,
                Issuer = certificate.IssuerName.Name,
                SerialNumber = sn,
                Certificate = certificate,
                IsCoSign = isCoSign,
                ResourceId = SelreRaFormUtils.GetResourceInfo(item.SignedAttributes, null)
            };

            // The same OnlyGost filter applies to countersigners at every depth.
            var counterSigners = _model.OnlyGost
                ? (from signerInfo in item.CounterSignerInfos.Cast<SignerInfo>() where SelreRaUtils.IsGostSigner(signerInfo) select signerInfo).ToList()
                : (from signerInfo in item.CounterSignerInfos.Cast<SignerInfo>() select signerInfo).ToList();
            for (var i = 0; i < counterSigners.Count; i++)
            {
                // Child numbers extend the parent's, e.g. the second countersigner of "1" becomes
                // "1.2", and its first countersigner becomes "1.2.1".
                var num = signNumber + "." + (i + 1);
                var counterSer = counterSigners[i];
                signatureVm.Children.Add(CreateSignatureVm(counterSer, num, true));
            }
            // HasChildren is set only when at least one countersigner row was added.
            if (signatureVm.Children.Count > 0) signatureVm.HasChildren = true;
            return signatureVm;
        }

        /// <summary>
        /// Expects Model to be set and SignatureList to exist; it leaves the rows untouched when
        /// there is no JSON or no row.
        /// </summary>
        public void ShowVerifyResult()
        {
            if (_model.VerifyJson == null)
            {
                Log.Info("Отсутствуют данные о результатах проверки ЭП");
                return;
            }

            if (SignatureList.Count == 0)
            {
                Log.Info("Отсутствуют ЭП для вывовда результатов проверки");
                return;
            }

            // The top-level entries are read from result.signatures in the model's VerifyJson.
            var signatures = (JArray) _model.VerifyJson["result"]["signatures"];
            SetSignVerifyRes(SignatureList.Cast<SignatureVM>().ToList(), signatures);

            // The flag is raised only after results are attached, so bindings on
            // CountCorrectSignatures read the updated statuses.
            SignaturesVerified = true;
            OnPropertyChanged("CountCorrectSignatures");
            OnPropertyChanged("SignaturesVerified");

        }

        private void SetSignVerifyRes(List<SignatureVM> signatureList, JArray signaturesJson)
        {
            // Results pair with signatures by number: the JSON entry whose sign_index is the
            // signature's number goes to it, so a signer missing from either list shifts no other.
            for (var i = 0; i < signatureList.Count; i++)
            {
                var element = signatureList[i];
                // sign_index is compared as a string with Num, so nested entries must carry the
                // full dotted number, such as "1.2".
                var verifyJson = (JObject) signaturesJson.FirstOrDefault(json => (string) json["sign_index"] == element.Num);
                if (verifyJson == null) continue;
                element.VerifyJson = verifyJson;
                // Recursion goes only as deep as both the rows and the JSON have countersigners.
                if (element.HasChildren && element.VerifyJson.ContainsKey("counter_signatures"))
                {
                    SetSignVerifyRes(element.Children.Cast<SignatureVM>().ToList(),
                        (JArray) element.VerifyJson["counter_signatures"]);
                }
            }
        }

        #region INotifyPropertyChanged


        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // propertyName defaults to the calling member's name, so property setters can call
            // this without arguments.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}

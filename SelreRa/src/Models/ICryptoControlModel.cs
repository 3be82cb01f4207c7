/*
 * Extends the content model with what a view needs to run one operation. It provides the operation
 * kind, titles, the signature tree and receiver certificates that can be added or removed. It also
 * supplies grid rows for the window shown before the run and Execute, which yields a
 * SelreRaResult.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using SelreRa.utils;

namespace SelreRa.Models
{
    public interface ICryptoControlModel : IContentControlModel
    {
        string SystemId { get; }
        SelreRaOperationEnum Operation { get; }
        string ContentTitle { get; }
        string ContentDescription { get; }
        bool ShowFinalResult { get; }
        int FinalResult { get; }
        bool Verified { get; }

        List<TreeSign> SignList { get; }
        string GetProtocol();
        void Verify();
        List<ReceiverModel> ReceiverList { get; }
        void AddReceiver(X509Certificate2 certificate);
        void DeleteReceiver(ReceiverModel receiverModel);
        bool CanEditRecivers { get; }
        List<DataGridItem> BeforeWindowParams();
        List<DataGridItem> BeforeWindowContentParams();
        SelreRaResult Execute();
    }
}

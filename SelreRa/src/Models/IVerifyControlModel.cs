/*
 * Exposes a verification outcome for display: the signature tree, the count of valid signatures
 * and the JSON data. It also provides grid rows for the window shown afterwards, a generated
 * protocol, the SelreRaResult, and CreateInfoZip, which takes a target path.
 */
using System;
using System.Collections.Generic;
using SelreRa.utils;
using Newtonsoft.Json.Linq;

namespace SelreRa.Models
{
    public interface IVerifyControlModel : IContentControlModel
    {
        SelreRaOperationEnum Operation { get; }
        string ContentTitle { get; }
        string ContentDescription { get; }
        bool ShowFinalResult { get; }
        int FinalResult { get; }
        List<TreeSign> SignList { get; }
        string GenerateProtocol();
        int CountValidSign { get; }
        JObject VerifyJson { get; }
        List<DataGridItem> AfterWindowParams();
        List<DataGridItem> AfterWindowContentParams();
        SelreRaResult Result { get; }
        void CreateInfoZip(String path);
        string SystemId { get; }
    }
}

/*
 * Exercises the signature library end to end: a checker run on CMS messages the tests build, hash
 * and base64 helpers, certificate requests checked by OpenSSL, and provider jobs such as sign,
 * verify, encrypt and XML signing. MakeCert builds RSA certificates with BouncyCastle. The shared
 * Provider is built lazily on its first use: it installs a CA and a leaf through certmgr and sets
 * LeafB64. Window, On, All and Answer drive the provider's dialogs from a second thread, so a test
 * can make a blocking call while the thread finds the form, reads or sets its controls on the UI
 * thread, and closes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using AttributePkcs = Org.BouncyCastle.Asn1.Pkcs.AttributePkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using SelreRa;
using SelreRa.CryptoApiProvider;
using SelreRa.Params;
using SelreRa.Securty;
using Xunit;

// SelreRa: the checker/parser on a CMS the test makes, the hash rules, base64 input, and the
// jobs through ICryptoApiProvider with an RSA test certificate put into the Mono store by certmgr.
public class SelreRaTests
{
    /// <summary>
    /// Returns the certificate loaded from the PKCS#12 bytes it also hands back in pfx. Without an
    /// issuer the certificate is self-signed, and a CA call also stores its key pair in Ca.
    /// </summary>
    static X509Certificate2 MakeCert(string cn, out byte[] pfx, AsymmetricCipherKeyPair issuer = null, string issuerCn = null, bool ca = false)
    {
        var gen = new RsaKeyPairGenerator();
        gen.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
        AsymmetricCipherKeyPair keys;
        // Mono's store (certmgr -importKey) keeps no key whose private exponent is shorter than the modulus, or a CRT part than half of it
        Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters key;
        // Draws whole new pairs until the private exponent is longer than 2040 bits and P, Q, DP,
        // DQ and QInv are each longer than 1016 bits, so this loop can take several tries.
        do key = (Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters)(keys = gen.GenerateKeyPair()).Private;
        while (key.Exponent.BitLength <= 2040 || new[] { key.P, key.Q, key.DP, key.DQ, key.QInv }.Any(part => part.BitLength <= 1016));
        var c = new X509V3CertificateGenerator();
        // Masking the tick count to its low 31 bits keeps the serial positive.
        c.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks & 0x7FFFFFFF));
        c.SetSubjectDN(new X509Name("CN=" + cn));
        // When issuerCn is null the issuer name equals the subject name, matching the
        // self-signature chosen below.
        c.SetIssuerDN(new X509Name("CN=" + (issuerCn ?? cn)));
        c.SetNotBefore(DateTime.UtcNow.AddDays(-1));
        c.SetNotAfter(DateTime.UtcNow.AddYears(5));
        c.SetPublicKey(keys.Public);
        c.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(ca));
        c.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(ca ? KeyUsage.KeyCertSign | KeyUsage.CrlSign
            : KeyUsage.DigitalSignature | KeyUsage.NonRepudiation | KeyUsage.KeyEncipherment | KeyUsage.DataEncipherment));
        // The certificate is signed with the issuer's private key when one is given, otherwise
        // with its own key.
        var cert = c.Generate(new Asn1SignatureFactory("SHA256WITHRSA", (issuer ?? keys).Private));
        var store = new Pkcs12StoreBuilder().SetUseDerEncoding(true).Build();
        store.SetKeyEntry("k", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(cert) });
        // The password "pw" must match the one used to load the result below and the one passed to
        // certmgr -importKey.
        using (var ms = new MemoryStream()) { store.Save(ms, "pw".ToCharArray(), new SecureRandom()); pfx = ms.ToArray(); }
        // This side effect is how the Provider factory gets the CA key pair to sign the leaf, so
        // the CA has to be made first.
        if (ca) Ca = keys;
        // Exportable lets the CmsSigner and certmgr steps use the private key that comes with the
        // certificate.
        return new X509Certificate2(pfx, "pw", X509KeyStorageFlags.Exportable);
    }

    /// <summary>
    /// Holds the key pair of the most recent CA call to MakeCert; it is read only after that call.
    /// </summary>
    static AsymmetricCipherKeyPair Ca;
    /// <summary>
    /// Built once, on the first Provider.Value of any test, and then shared; each test that needs
    /// the store certificate or LeafB64 reads Provider.Value first.
    /// </summary>
    static readonly Lazy<ICryptoApiProvider> Provider = new Lazy<ICryptoApiProvider>(() =>
    {
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "selrera-" + Guid.NewGuid())).FullName;
        // A fresh GUID makes each run's CA name unique, so the new leaf chains only to the CA
        // installed in this run.
        var caName = "SelreRa Tests CA " + Guid.NewGuid().ToString("N");
        var ca = MakeCert(caName, out _, ca: true);
        // Passing Ca here depends on the line above having just set it.
        var leaf = MakeCert("SelreRa Tests Signer", out var pfx, Ca, caName);
        File.WriteAllBytes(Path.Combine(dir, "ca.cer"), ca.RawData);
        File.WriteAllBytes(Path.Combine(dir, "leaf.cer"), leaf.RawData);
        File.WriteAllBytes(Path.Combine(dir, "leaf.pfx"), pfx);
        var my = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        my.Open(OpenFlags.ReadWrite);
        // Earlier leaves with the same subject are removed, so only the one installed below
        // carries this subject in the store.
        foreach (var old in my.Certificates.Cast<X509Certificate2>().Where(c => c.Subject == "CN=SelreRa Tests Signer").ToList()) my.Remove(old);
        // The order matters: the CA goes into Trust, then the leaf into My, then its private key
        // is imported from the PFX with password pw. WaitForExit finishes each step before the
        // next one starts.
        foreach (var args in new[] { "-add -c Trust ca.cer", "-add -c My leaf.cer", "-importKey -c -p pw My leaf.pfx" })
            Process.Start(new ProcessStartInfo("certmgr", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit();
        CryptoApiHelper.VisualDelegate = new CrPluginAPI.Implementation.VisualDelegate();
        LeafB64 = Convert.ToBase64String(leaf.RawData);
        // DefaultCertificate holds the leaf's serial number, so the provider's jobs use the
        // certificate just installed.
        return CryptoApiProviderFactory.GetCryptoApiProvider(new CryptoApiParams
        {
            ForceInit = true, DefaultCertificate = leaf.SerialNumber, EncryptAlgoritmOid = SelreRaOids.EncryptAlgorithmOids["AES256"],
            TspHashAlgoritmOid = SelreRaOids.TspHashAlgorithmOids["GOST3411_2012_256"], SignExtensions = ".sig", EncryptExts = ".enc"
        });
    });
    /// <summary>
    /// Set only inside the Provider factory, so it stays null until Provider.Value has been read.
    /// </summary>
    static string LeafB64;
    /// <summary>
    /// Provider calls take their text as base64 of UTF-8, for example "hello" becomes "aGVsbG8=".
    /// </summary>
    static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
    static string Data(SelreRaResult r) => (string)r.JObject["data"];

    [Fact]
    public void CheckerReportsParsedAttributesAndTheSignatureValue()
    {
        var data = Encoding.UTF8.GetBytes("document");
        // The second argument true makes the CMS detached, so the data has to be passed to the
        // checker separately.
        var cms = new SignedCms(new ContentInfo(data), true);
        var signer = new CmsSigner(MakeCert("Checker", out _));
        signer.SignedAttributes.Add(new Pkcs9SigningTime(new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc)));
        cms.ComputeSignature(signer, false);
        var sig = cms.Encode();
        // The checker gets the decoded SignedCms, the raw data and the encoded signature together;
        // 0 in verification_status stands for a valid signature.
        dynamic res = new SelreRaChecker().FullCheckSignature(cms, 3, false, data, sig, false);
        var signature = res.result.signatures[0];
        Assert.Equal(0, (int)signature.sign_info_status.verification_status);
        // The signing time shows up among the parsed signed attributes as day.month.year and time
        // in UTC.
        Assert.Contains("06.05.2024 07:08:09", ((JArray)signature.signed_attributes).ToString());

        // Decodes the same signature bytes against different detached content, so the digest no
        // longer matches and the status becomes -1.
        var forged = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes("forged")), true);
        forged.Decode(sig);
        dynamic bad = new SelreRaChecker().FullCheckSignature(forged, 3, false, Encoding.UTF8.GetBytes("forged"), sig, false);
        Assert.Equal(-1, (int)bad.result.signatures[0].sign_info_status.verification_status);
    }

    [Fact]
    public void CalcHashGivesGostDigestsAsHexWithTheGost94NibbleSwap()
    {
        var m1 = Encoding.ASCII.GetBytes("012345678901234567890123456789012345678901234567890123456789012");
        // The expected value is base64 of the uppercase hex text, so CalcHash returns the digest
        // as hex and then base64-encodes that text.
        Assert.Equal(B64("9D151EEFD8590B89DAA6BA6CB74AF9275DD051026BB149A452FD84E5E57B5500"), ScrtUtils.CalcHash(m1, "1.2.643.7.1.1.2.2", out _));
        // GOST R 34.11-94 "abc" = b285056d...: each pair of hex digits comes out swapped.
        Assert.Equal(B64("2B5850D6FB817D93D26777635942DD41474795DE183499E761B392689FF24DC2"), ScrtUtils.CalcHash(Encoding.ASCII.GetBytes("abc"), "1.2.643.2.2.9", out _));
        // An unknown algorithm OID gives null, and the out error text names that OID.
        Assert.Null(ScrtUtils.CalcHash(m1, "1.2.3.4", out var err));
        Assert.Contains("1.2.3.4", err);
    }

    [Fact]
    public void CryptStringToBinaryTakesArmouredOrBareBase64Only()
    {
        // Armoured input loses its BEGIN and END lines before decoding, so "AQID" gives bytes 1,
        // 2, 3.
        Assert.Equal(new byte[] { 1, 2, 3 }, X509Utils.CryptStringToBinary("-----BEGIN PKCS7-----\r\nAQID\r\n-----END PKCS7-----\r\n"));
        // Spaces and line breaks inside bare base64 are ignored.
        Assert.Equal(new byte[] { 1, 2, 3 }, X509Utils.CryptStringToBinary(" AQ\nID "));
        Assert.ThrowsAny<FormatException>(() => X509Utils.CryptStringToBinary("<xml/>"));
    }

    [Fact]
    public void RequestCertificateMakesAGost2012RequestWithoutCaKeyUsages()
    {
        // The subject comes in as base64 of semicolon-separated name parts. The request in the
        // result's data is base64 DER.
        var r = LocalCryptoApiProvider.RequestCertificate(B64("CN=Иванов;C=RU"), 0xF6, "1.3.6.1.5.5.7.3.2", null, B64(""),
            "Crypto-Pro GOST R 34.10-2012 Cryptographic Service Provider", "", "");
        var csr = new Pkcs10CertificationRequest(Convert.FromBase64String((string)r.JObject["data"]["request"]));
        Assert.Equal("1.2.643.7.1.1.3.2", csr.SignatureAlgorithm.Algorithm.Id);
        // BouncyCastle prints the subject with C before CN, the reverse of the input order.
        Assert.Equal("C=RU,CN=Иванов", csr.GetCertificationRequestInfo().Subject.ToString());
        // Reads the extension request from the first attribute of the request info, so the test
        // relies on it being at index 0.
        var ext = X509Extensions.GetInstance(AttributePkcs.GetInstance(csr.GetCertificationRequestInfo().Attributes[0]).AttrValues[0]);
        Assert.Equal(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation | KeyUsage.KeyEncipherment | KeyUsage.DataEncipherment,
            KeyUsage.GetInstance(ext.GetExtension(X509Extensions.KeyUsage).GetParsedValue()).IntValue);
    }

    /// <summary>
    /// Runs openssl in dir and returns its standard output followed by its standard error, both
    /// read to the end before waiting for the exit.
    /// </summary>
    internal static string OpenSsl(string dir, string args)
    {
        var p = Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        var output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
        p.WaitForExit();
        return output;
    }

    [Fact]
    public void GostSignaturesOfOpenSslCheckAndGostRequestsPassOpenSsl()
    {
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "selrera-gost-" + Guid.NewGuid())).FullName;
        File.WriteAllText(Path.Combine(dir, "data.txt"), "gost data");
        // A self-signed GOST 2012-256 certificate and key, made by OpenSSL's gost engine, serve as
        // a signer from outside the library.
        OpenSsl(dir, "req -engine gost -x509 -newkey gost2012_256 -pkeyopt paramset:A -nodes -keyout k.pem -out c.pem -subj /CN=G -md_gost12_256");
        OpenSsl(dir, "cms -engine gost -sign -binary -in data.txt -signer c.pem -inkey k.pem -md md_gost12_256 -outform DER -out s.p7s");
        var sig = File.ReadAllBytes(Path.Combine(dir, "s.p7s"));
        // Returning without an exception means the detached signature matched; the next line
        // expects other data to throw.
        SelreRa.utils.SelreRaUtils.VerifyDetachedMessageSignature(Encoding.UTF8.GetBytes("gost data"), sig, null, 0);
        Assert.ThrowsAny<Exception>(() => SelreRa.utils.SelreRaUtils.VerifyDetachedMessageSignature(Encoding.UTF8.GetBytes("other"), sig, null, 0));

        var r = LocalCryptoApiProvider.RequestCertificate(B64("CN=G"), 0x80, null, null, B64(""), "Crypto-Pro GOST R 34.10-2012 Cryptographic Service Provider", "", "");
        // The base64 request is wrapped in PEM lines so that openssl req can read it and check its
        // self-signature.
        File.WriteAllText(Path.Combine(dir, "r.pem"), "-----BEGIN CERTIFICATE REQUEST-----\n" + (string)r.JObject["data"]["request"] + "\n-----END CERTIFICATE REQUEST-----\n");
        Assert.Contains("verify OK", OpenSsl(dir, "req -engine gost -in r.pem -verify -noout"));
    }

    [Fact]
    public void SignThenVerifyThroughTheProvider()
    {
        var p = Provider.Value;
        var content = B64("hello");
        var sign = p.Sign(content, 0, null, 0, false, false, 0, false, "t", null, ".txt", false, B64("к"), false, null, null, null);
        Assert.Equal(ResultType.Success, sign.ResultType);
        // The signature comes back base64 in the result's data and is fed straight back to Verify
        // with the same content.
        var verify = p.Verify(content, 0, Data(sign), 0, 3, false, false, "t", null, ".txt", false, false, false, false, null, null);
        Assert.Equal(0, (int)verify.JsonVerify["result"]["signatures"][0]["sign_info_status"]["verification_status"]);
        // Countersigning the first signature adds one counter signature to its signer, which the
        // next verify reports.
        var counter = p.CounterSign(content, 0, Data(sign), 0, "1", false, false, 0, false, "t", null, ".txt", null, false, null);
        var again = p.Verify(content, 0, Data(counter), 0, 3, false, true, "t", null, ".txt", false, false, false, false, null, null);
        Assert.Single(again.JsonVerify["result"]["signatures"][0]["counter_signatures"]);
        var form = Window("VerifyFormEx");
        // Two signatures, both valid, are expected: the signer and its countersigner. The label is
        // read and the form is closed on the UI thread.
        Assert.Equal("Подписей: 2, действительных: 2", On(form, () => { var text = All(form).First(c => c.Text.StartsWith("Подписей")).Text; form.Close(); return text; }));
    }

    [Fact]
    public void EncryptThenDecryptThroughTheProvider()
    {
        var p = Provider.Value;
        // Encrypts to the leaf certificate, given as base64 DER; Decrypt can then use the private
        // key that certmgr imported.
        var enc = p.Encrypt(B64("secret"), 0, LeafB64, false, "t", null, ".txt", false);
        Assert.Equal(ResultType.Success, enc.ResultType);
        var dec = p.Decrypt(Data(enc), 0, false, "t", null, false);
        Assert.Equal("secret", Encoding.UTF8.GetString(Convert.FromBase64String(Data(dec))));
    }

    [Fact]
    public void SignXmlThenVerifyXmlThroughTheProvider()
    {
        var p = Provider.Value;
        var signed = p.SignXml(B64("<doc><a>1</a></doc>"), 0, "", null, null, false, false, "t", null, false, null, null);
        Assert.Equal(ResultType.Success, signed.ResultType);
        // SignXml returns the signed document as base64, which is decoded here so it can be
        // edited.
        var xml = Encoding.UTF8.GetString(Convert.FromBase64String(Data(signed)));
        Assert.Equal(0, (int)p.VerifyXml(B64(xml), 0, 3, false, "t", null, false, null, null).JsonVerify["result"]["signatures"][0]["sign_info_status"]["verification_status"]);
        // Changing the element value after signing breaks the digest, so the status becomes -1.
        var tampered = p.VerifyXml(B64(xml.Replace("<a>1</a>", "<a>2</a>")), 0, 3, false, "t", null, false, null, null);
        Assert.Equal(-1, (int)tampered.JsonVerify["result"]["signatures"][0]["sign_info_status"]["verification_status"]);
    }

    // Windows: a helper thread waits for the window, checks it and answers like the user.
    static Form Window(string type)
    {
        // Polls up to 300 times at 100 ms, about 30 seconds. Once a visible form of that type name
        // shows up, it waits another 300 ms before returning it.
        for (var i = 0; i < 300; i++, Thread.Sleep(100))
        {
            var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == type && f.Visible);
            if (form != null) { Thread.Sleep(300); return form; }
        }
        throw new TimeoutException(type);
    }

    /// <summary>
    /// Runs the function on the form's UI thread through Invoke and returns its result, because
    /// controls may only be touched there.
    /// </summary>
    static T On<T>(Form form, Func<T> action) => (T)form.Invoke(action);
    /// <summary>
    /// Lists every descendant control depth-first, parent before children, but not c itself.
    /// </summary>
    static Control[] All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x))).ToArray();
    /// <summary>
    /// Starts its own thread so that the test can make the blocking call that opens the dialog.
    /// After the optional check runs, the form is closed with the given answer.
    /// </summary>
    internal static void Answer(string type, DialogResult answer, Action<Form> check = null) => new Thread(() =>
    {
        var form = Window(type);
        On(form, () => { check?.Invoke(form); form.DialogResult = answer; form.Close(); return 0; });
    }).Start();

    [Fact]
    public void SignWithTheWindowBeforeSignsOnOkAndStopsOnCancel()
    {
        var p = Provider.Value;
        // The answering thread has to start before Sign, because Sign does not return while the
        // dialog is open.
        Answer("CryptoFormEx", DialogResult.OK);
        Assert.Equal(ResultType.Success, p.Sign(B64("x"), 0, null, 0, false, false, 0, true, "t", null, ".txt", false, null, false, null, null, null).ResultType);
        Answer("CryptoFormEx", DialogResult.Cancel);
        // Cancelling the dialog gives Warn instead of Success.
        Assert.Equal(ResultType.Warn, p.Sign(B64("x"), 0, null, 0, false, false, 0, true, "t", null, ".txt", false, null, false, null, null, null).ResultType);
    }

    [Fact]
    public void VerifyWindowShowsAValidAndABrokenSignatureAndWritesTheProtocol()
    {
        var p = Provider.Value;
        var data = Encoding.UTF8.GetBytes("two signers");
        var cms = new SignedCms(new ContentInfo(data), true);
        foreach (var name in new[] { "First", "Second" })
        {
            var signer = new CmsSigner(MakeCert(name, out _));
            signer.SignedAttributes.Add(new Pkcs9SigningTime());
            cms.ComputeSignature(signer, false);
        }
        var sig = cms.Encode();
        // BouncyCastle gives the raw signature value of the last signer, so the test can find
        // those bytes in the encoding.
        var second = new Org.BouncyCastle.Cms.CmsSignedData(sig).GetSignerInfos().GetSigners().Cast<Org.BouncyCastle.Cms.SignerInformation>().Last().GetSignature();
        for (var i = 0; i < sig.Length; i++)
            if (sig.Skip(i).Take(second.Length).SequenceEqual(second)) { sig[i + 10] ^= 0xFF; break; }
        p.Verify(Convert.ToBase64String(data), 0, Convert.ToBase64String(sig), 0, 3, false, true, "t", null, ".txt", false, false, false, false, null, null);
        var form = Window("VerifyFormEx");
        var control = (SelreRa.content.VerifyControl)All(form).First(c => c is SelreRa.content.VerifyControl);
        // MathResult is read for each tree node, in order: 0 for the valid signature and -1 for
        // the broken one.
        var results = On(form, () => control.SignTree.Objects.Cast<SelreRa.utils.TreeSign>().Select(t => t.MathResult).ToArray());
        // Clicking the protocol button writes the report file checked below; the form is closed in
        // the same UI-thread call.
        On(form, () => { All(form).OfType<Button>().First(b => b.Text == "Протокол").PerformClick(); form.Close(); return 0; });
        Assert.Equal(new[] { 0, -1 }, results);
        Assert.Contains("Подпись № 2", File.ReadAllText(control.ProtocolPath));
    }

    [Fact]
    public void MultipleVerifyWindowListsTheThreeFiles()
    {
        var p = Provider.Value;
        var items = new JArray();
        for (var i = 0; i < 3; i++)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "file " + i);
            // Content type 2 makes the content base64 of a file path, so the signing step reads
            // the temporary file.
            var sign = p.Sign(B64(file), 2, null, 0, false, false, 0, false, null, null, ".txt", false, null, false, null, null, null);
            // Each item gives its content, content type, detached signature and signature type in
            // the shape MultipleVerify reads.
            items.Add(new JObject { ["content"] = B64(file), ["content_type"] = 2, ["signature"] = Data(sign), ["signature_type"] = 0 });
        }
        var result = p.MultipleVerify(items.ToString(), 3, false, true, false, false, false, false);
        Assert.Equal(3, (int)result.JObject["data"]["number_successful_operations"]);
        var form = Window("MultipleVerifyForm");
        var titles = On(form, () => All(form).OfType<SelreRa.content.OperationItemControl>().Select(c => c.CountSign).ToArray());
        On(form, () => { form.Close(); return 0; });
        // Each of the three files has exactly one signature.
        Assert.Equal(new[] { 1, 1, 1 }, titles);
    }

    [Fact]
    public void ChooseCertificateReturnsTheOneTheUserPicks()
    {
        var certs = new X509Certificate2Collection(new[] { MakeCert("A", out _), MakeCert("B", out _), MakeCert("C", out _) });
        // Runs on the UI thread before OK: it moves the selection from the first item to the
        // third, so the expected pick is CN=C.
        Answer("CertificateSelectForm", DialogResult.OK, f =>
        {
            var list = All(f).OfType<ListView>().First();
            list.Items[0].Selected = false;
            list.Items[2].Selected = true;
        });
        Assert.Equal("CN=C", SelreRa.utils.SelreRaUtils.ChooseCertificate(certs, "t").Subject);
    }

    [Fact]
    public void CurrentCertificateWindowShowsTheCertificateFields()
    {
        var p = Provider.Value;
        // The dialog opens from this call; Provider.Value has already set LeafB64, which the check
        // below reads.
        p.CurrentCertificate(false, false, true);
        var form = Window("CertificateViewForm");
        // The second column of each list row holds a field value, and one of them has to be the
        // leaf's serial number.
        var fields = On(form, () => All(form).OfType<ListView>().First().Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToList());
        On(form, () => { form.Close(); return 0; });
        Assert.Contains(new X509Certificate2(Convert.FromBase64String(LeafB64)).SerialNumber, fields);
    }
}

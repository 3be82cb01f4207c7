using System;
using System.Runtime.InteropServices;
using CrPluginAPI.Enums;

namespace SelreRa
{
    /// <summary>
    /// Класс отвечает за встраивание Signature в XML 
    /// </summary>
    public static class XmlSecUnmanaged
    {
        /// <summary>
        /// Cdecl matches the native library's calling convention; the delegate passed to
        /// WrapperInit must stay referenced on the managed side while native code may call it, or
        /// the collector can free it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void xmlErrorsCallback(
            [MarshalAs(UnmanagedType.LPStr)] string file,
            int line, 
            [MarshalAs(UnmanagedType.LPStr)] string func,
            [MarshalAs(UnmanagedType.LPStr)] string errorObject,
            [MarshalAs(UnmanagedType.LPStr)] string errorSubject,
            int reason, 
            [MarshalAs(UnmanagedType.LPStr)] string msg);

        /// <summary>
        /// Инициализация библиотеки
        /// </summary>
        /// <returns>true - если все ок, false - в случае ошибки</returns>
        public static int WrapperInitLib() => XmlSecWrapper.WrapperInitLib();

        /// <summary>
        /// Инициализация хмл возможностей. Должна быть вызвана перед работой с хмл и после WrapperInitLib()
        /// </summary>
        /// <param name="certContent">сертификат для подписи</param>
        /// <param name="certLen">длина сертификата</param>
        /// <returns>true - если все ок, false - в случае ошибки</returns>
        public static int WrapperInit(byte[] certContent, int certLen, [MarshalAs(UnmanagedType.FunctionPtr)] ref xmlErrorsCallback errorDelegate) => XmlSecWrapper.WrapperInit(certContent, certLen, ref errorDelegate);

        /// <summary>
        /// Освобождение всех неуправляемых хмл ресурсов. Должна быть вызвана перед освобождением ресурсов
        /// </summary>
        public static void WrapperShutdown() => XmlSecWrapper.WrapperShutdown();

        /// <summary>
        /// Созание подписи Xml
        /// </summary>
        /// <param name="content">подписываемый xml</param>
        /// <param name="contentLen">длина подписываемого xml</param>
        /// <param name="uri">uri подписи</param>
        /// <param name="smevSign"> true - для подписи СМЭП, false - обычная подпись</param>
        /// <param name="targetNode">если не null - то указывает имя тэга, который необходимо подписать</param>
        /// <param name="idSignature">идентификатор подписи</param>
        /// <param name="prefixSignature">префикс ns при подписи</param>
        /// <param name="sResultPtr">результат со строкой Xml с Подписью</param>
        /// <param name="disabledAddCertInfo">значение для определения внедрения информации об сертификате в подпись: 0 по д-у, 1 выключить внедрение, 2 принудительно включить сертификат</param>
        /// <returns>true - если все ок, false - в случае ошибки</returns>
        public static int WrapperSignXml(
              Byte[] content,
              int contentLen,
              Byte[] uri,
              int smevSign,
              Byte[] targetNode,
              Byte[] idSignature,
              Byte[] prefixSignature,
              ref IntPtr sResultPtr, int disabledAddCertInfo) => XmlSecWrapper.WrapperSignXml(content, contentLen, uri, smevSign, targetNode, idSignature, prefixSignature, ref sResultPtr, disabledAddCertInfo);

        /// <summary>
        /// Проверка подписи
        /// </summary>
        /// <param name="content">подписанный xml</param>
        /// <param name="contentLen">длина подписанного xml</param>
        /// <param name="result">результат проверки подписи</param>
        /// <returns>true - если все ок, false - в случае ошибки</returns>
        public static int WrapperVerifyXml(Byte[] content, int contentLen, ref IntPtr result) => XmlSecWrapper.WrapperVerifyXml(content, contentLen, ref result);

        /// <summary>
        /// Failures are only logged, and the integer result of WrapperInitLib is discarded, so
        /// callers get no sign of whether initialisation succeeded.
        /// </summary>
        public static void InitXmlLib()
        {
            try
            {
                // This must run before WrapperInit and any sign or verify calls.
                XmlSecUnmanaged.WrapperInitLib();
            }
            catch (Exception ex)
            {
                CryptoLogger.Log.Error("Ошибка инициализации xml библиотеки", ex);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using SelreRa.Models;
using Newtonsoft.Json.Linq;
using SelreRa.utils;

namespace SelreRa.ViewModel
{
    /**
     * Вид результатов выполнения действия файй или со списком файлов
     */
    internal class ListActionVM
    {
        /// <summary>
        /// Команда отображения протокола
        /// </summary>
        public CommandHandler ShowProtocolCommand { get; private set; }

        /// <summary>
        /// Модели для формирования представления
        /// </summary>
        private List<IItemActionModel> _models;

        /// <summary>
        /// Путь к протоколу проверки
        /// </summary>
        private string _protocolPath;

        public ListActionVM()
        {
            ShowProtocolCommand = new CommandHandler(ShowProtocol, false);
        }

        /// <summary>
        /// Тип выполняемого действия
        /// </summary>
        public SelreRaOperationEnum Operation { get; set; }

        /// <summary>
        /// Список объектов для отображения
        /// </summary>
        public ObservableCollection<IItemAction> ItemList { get; set; }

        /// <summary>
        /// Модели объектов для отображения
        /// </summary>
        public List<IItemActionModel> Models
        {
            set
            {
                //Необходимо очистить все как модели, так и вьюхи в них
                _models = value;
                // Setting null detaches every view model from its model and drops the list instead
                // of building an empty one.
                if (_models == null)
                {
                    ClearModel();
                    return;
                }
                // A fresh collection is assigned rather than cleared, so the property must be set
                // after Operation or every model falls through to the error view.
                ItemList = new ObservableCollection<IItemAction>();
                //Создание моделей представлений
                foreach (var model in _models)
                {
                    // A missing "Success" key or a failed cast to VerifyModel throws here; the
                    // exception is logged and the model still gets an error row below.
                    try
                    {
                        // Only a result whose "Success" is 0 gets a VerifyVM; any other value, a
                        // null ResultJson or any other operation ends up as an ErrorItemVM.
                        if (model.ResultJson != null && (int)model.ResultJson["Success"] == 0)
                        {
                            if (Operation == SelreRaOperationEnum.Verify)
                            {
                                //Модель представления для проверки
                                ItemList.Add(new VerifyVM {Model = (VerifyModel) model});
                                continue;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CryptoLogger.Log.Error("Ошибка создания модели-представления для групповой операции", ex);
                        //В случае, если произошла ошибка, то дальнейшая логика триггерит отображение ошибки
                    }
                    ItemList.Add(new ErrorItemVM {Model = model});
                }
                //Формируем протокол для множественной проверки
                if (Operation == SelreRaOperationEnum.Verify)
                {
                    // The protocol command starts disabled and is enabled only for a verification
                    // list, even when every entry failed.
                    ShowProtocolCommand.CanExecute = true;
                }
            }
            get { return _models; }
        }

        /// <summary>
        /// Очистка модели с удалением временных файлов
        /// </summary>
        protected void ClearModel()
        {
            if (ItemList?.Count > 0)
            {
                //Очистка модели и вьюх в них
                foreach (var item in ItemList)
                {
                    item.Model = null;
                }
            }
            ItemList = null;
        }

        protected void ShowProtocol()
        {
            //Если данные файла отсутствует формируем новый файл, пи условии что 
            //отображаём множественную проверку
            if (string.IsNullOrWhiteSpace(_protocolPath) || !File.Exists(_protocolPath))
            {
                // A disabled command stays disabled until Models is set again with a verification
                // list.
                if (_models == null || _models.Count == 0)
                {
                    CryptoLogger.Log.Error("Отсутствуют данные для формирования протокола.");
                    ShowProtocolCommand.CanExecute = false;
                    return;
                }
                // The path is cached, so later clicks reopen the same file until it is deleted or
                // missing; a null result means nothing opens.
                _protocolPath = GenerateProtocol();
            }
            if (!string.IsNullOrEmpty(_protocolPath))
            {
                // Opens the file with whatever the shell associates with its extension.
                Process.Start(_protocolPath);
            }
        }

        private string GenerateProtocol()
        {
            try
            {
                var verifications = new JArray();
                //Количество успешных проверок
                var countSucceeded = 0;
                //Количество ошибок
                var countErrors = 0;
                // The cast inside foreach throws for any model that is not a VerifyModel, and the
                // catch below then makes the whole protocol null.
                foreach (VerifyModel model in _models)
                {
                    // Entries without a result are skipped but still counted in count_files, so
                    // count_files can exceed verified plus error files, for example 5 files giving
                    // 3 verified and 1 error.
                    if (model?.ResultJson == null || !model.ResultJson.ContainsKey("Success")) continue;
                    //Создание данных для проверки
                    var verifyJson = new JObject()
                    {
                        ["Success"] = model.ResultJson["Success"],
                        ["Message"] = model.ResultJson["Message"],
                        ["ContentTitle"] = model.ContentTitle
                    };
                    // A succeeded entry carries the detailed verification data, a failed one the
                    // error data from the result.
                    if ((int) model.ResultJson["Success"] == 0)
                    {
                        verifyJson["Data"] = model.VerifyJson;
                        countSucceeded++;
                    }
                    else
                    {
                        verifyJson["Data"] = model.ResultJson["Data"];
                        countErrors++;
                    }
                    verifications.Add(verifyJson);
                }
                dynamic protocolJson = new JObject();
                protocolJson.verifications = verifications;
                protocolJson.count_files = _models.Count;
                protocolJson.count_verified_files = countSucceeded;
                protocolJson.count_error_files = countErrors;
                return SelreRaFormUtils.GenerateTempProtocolPath(SelreRaUtils.ProtocolType.Multiply, protocolJson);
            }
            catch (Exception ex)
            {
                CryptoLogger.Log.Error("Произошла ошибка во время формирования протокола множественной проверки", ex);
            }
            return null;
        }

        /// <summary>
        /// Удаление списка временных файлов протокола или временных файлов одиночных протоколов
        /// </summary>
        public void ClearTempFile()
        {
            //Удаляем временный файл протокола
            if (!string.IsNullOrEmpty(_protocolPath) && File.Exists(_protocolPath))
            {
                // A failed delete is only logged so that the per-file cleanup still runs.
                try
                {
                    File.Delete(_protocolPath);
                }
                catch (Exception err)
                {
                    CryptoLogger.Log.Error("Не удалось удалить временный файл " + _protocolPath, err);
                }
            }
            // The per-file temporary files are removed even when no combined protocol was made.
            if (_models == null)
            {
                return;
            }
            //Удаляем временные файлы одиночных проверок
            foreach (var item in _models)
            {
                ((VerifyModel) item)
                ?.ClearTempFile();
            }
        }
    }
}

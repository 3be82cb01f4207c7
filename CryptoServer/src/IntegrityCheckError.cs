namespace CryptoServer
{
    //Класс описывает ошибку целостности
    public class IntegrityCheckError
    {
        //Ошибка
        public readonly string ErrorMessage;
        //Тип ошибки
        public readonly ErrorType ErrorType;

        /// <summary>
        /// Holds the error type together with its message.
        /// </summary>
        public IntegrityCheckError(ErrorType errorType, string errorMessage)
        {
            ErrorType = errorType;
            ErrorMessage = errorMessage;
        }
    }
}

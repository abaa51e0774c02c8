using System;

namespace RentaTix
{
    /// <summary>
    /// Класс, позволяющий генерировать идентификаторы Guid
    /// </summary>
    public class GuidGenerator
    {
        /// <summary>
        /// Сгенерировать новый идентификатор GUID
        /// </summary>
        /// <returns>Строка, представляющая собой новый сгенерированный идентификатор GUID</returns>
        public static string NewGuid()
        {
            string guidString = Guid.NewGuid().ToString();

            // Removing the dashes leaves 32 lowercase hex digits, the form stored as mail group
            // keys.
            guidString = guidString.Replace("-", "");

            return guidString;
        }
    }
}

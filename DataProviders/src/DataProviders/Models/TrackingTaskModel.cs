using System;
using DataProviders.Enums;

namespace DataProviders.Models
{
    public class TrackingTaskModel
    {
        private int _id;
        public int Id { get { return _id; } set { this._id = value; } }

        /// <summary>
        /// TrackingMailId id письма которое включено в задачу отслеживания
        /// </summary>
        public int TrackingMailId { get; set; }

        /// <summary>
        /// Дата начала отслеживания, начальная точка отсчета для вычисления срока
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Дата окончания отслеживания, конечная точка вычисления срока
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Корреспондент с которым ведется переписка
        /// </summary>
        public string CorespondedAddress { get; set; }

        /// <summary>
        /// Id письма, через которое была завершена задача (пришел ответ)
        /// </summary>
        public int? ChildMailId { get; set; }

        /// <summary>
        /// This throws ArgumentOutOfRangeException for a null or empty address. The dates are
        /// stored as given, with no check that the start precedes the end.
        /// </summary>
        public TrackingTaskModel(
            int trackingMailId,
            DateTime startDt, DateTime endDt,
            string correspondedAddress)
            : this()
        {
            // A null value here means no reply mail has ended the task yet.
            ChildMailId = null;

            if (String.IsNullOrEmpty(correspondedAddress))
            {
                throw new ArgumentOutOfRangeException("correspondedAddress");
            }

            TrackingMailId = trackingMailId;
            StartDate = startDt;
            EndDate = endDt;
            CorespondedAddress = correspondedAddress;
        }

        /// <summary>
        /// The value passed as correspondedName is stored as CorespondedAddress and must pass the
        /// same empty check. ChildMailId is set only after that validation succeeds.
        /// </summary>
        public TrackingTaskModel(
            int trackingMailId,
            DateTime startDt, DateTime endDt,
            string correspondedName, int? childMailId)
            : this(trackingMailId, startDt, endDt, correspondedName)
        {
            ChildMailId = childMailId;
        }

        /// <summary>
        /// This skips the address check, so CorespondedAddress may stay null.
        /// </summary>
        public TrackingTaskModel()
        {
        }
    }
}

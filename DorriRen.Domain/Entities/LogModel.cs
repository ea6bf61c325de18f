/*
 * Holds a log entry whose Utc offset is the whole-minute gap between a fixed OriginalDate and the
 * current CreatedOn, recomputed on every CreatedOn assignment.
 */
using System;

namespace DorriRen.Domain.Entities
{
    public class LogModel
    {
        private DateTime _createdOn;

        public LogModel(int id, string source, string data, DateTime createdOn)
        {
            Id = id;
            Source = source;
            Data = data;
            // OriginalDate must be set before CreatedOn, because the CreatedOn setter computes Utc
            // from it; both start equal, so Utc starts at 0.
            OriginalDate = createdOn;
            CreatedOn = createdOn;
            CalculateUtc();
        }

        public int Id { get; set; }

        public string Type => "ALOHA";

        public string Source { get; set; }

        public string Data { get; set; }

        public int Utc { get; private set; }

        public DateTime CreatedOn 
        {
            get => _createdOn;
            set
            {
                _createdOn = value;
                CalculateUtc();
            }
        }

        public DateTime OriginalDate { get; }

        /// <summary>
        /// The copy takes the given entry's current CreatedOn as its OriginalDate, so its Utc
        /// restarts at 0.
        /// </summary>
        public LogModel Copy(LogModel logModel)
        {
            return new LogModel(
                logModel.Id,
                logModel.Source,
                logModel.Data,
                logModel.CreatedOn);
        }

        private void CalculateUtc()
        {
            // The int cast truncates toward zero: OriginalDate 12:00 and CreatedOn 10:00 give 120,
            // and a 90.5-minute gap gives 90.
            Utc = (int)(OriginalDate - CreatedOn).TotalMinutes;
        }
    }
}

/*
 * Records progress through one tutorial step. Values turns the step enum into an id string that
 * sorts by number, and adds the sequence number, status, time on step and a completion flag.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using quarefen.services.analytics;

    public class TutorialStep : AnalyticsEvent
    {
        public override string EventKey
        {
            get { return "TUTORIAL_STEP"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                // The numeric value is padded to at least two digits, then comes an underscore and
                // the member name. A member with value 3 gives 03_ followed by its name, and value
                // 12 gives 12_ and its name; a value with three or more digits is kept whole.
                data.Add(STEP_ID, ((int)stepId).ToString("00") + "_" + stepId.ToString());
                data.Add(STEP_SEQUENCE_NUMBER, stepSequenceNumber);
                // Sent as the StepStatus member name.
                data.Add(STEP_STATUS, stepStatus.ToString());
                data.Add(TIME_ON_STEP, timeOnStep);
                data.Add(IS_TUTO_COMPLETE, isTutoComplete);
                return data;
            }
        }

        private const string STEP_ID = "step_id";
        public StepId stepId;

        private const string STEP_SEQUENCE_NUMBER = "step_sequence_number";
        public int stepSequenceNumber;

        private const string STEP_STATUS = "step_status";
        public StepStatus stepStatus;

        private const string TIME_ON_STEP = "time_on_step";
        /// <summary>
        /// Float seconds boxed as float, so fractional time is kept.
        /// </summary>
        public float timeOnStep;

        private const string IS_TUTO_COMPLETE = "is_tuto_complete";
        public bool isTutoComplete;
    }
}

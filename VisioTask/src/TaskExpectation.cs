using System.Data.SQLite;
using Helpers;
using RentaTix;

namespace VisioTask
{
    /// <summary>
    /// An expectation text plus a guid. The guid is the key used to find this item's database row.
    /// </summary>
    public class TaskExpectation
    {

        private string Expectation;
        private string ExpectationGuid;

        /**  И контекст правильного выполнения задания4 */
        public string expectation
        {
            get { return Expectation; }
            set { Expectation = value; }
        }

        public string expectationGuid
        {
            get { return ExpectationGuid; }
            set { ExpectationGuid = value; }
        }

        public TaskExpectation()
        {
            expectationGuid = GuidGenerator.NewGuid();
            expectation = "";
        }

        public TaskExpectation(string exp)
        {
            expectation = exp;
            expectationGuid = GuidGenerator.NewGuid();
        }

        /// <summary>
        /// The copy keeps the same guid, so saving it updates the original's row instead of adding
        /// a new one.
        /// </summary>
        public TaskExpectation Clone()
        {
            TaskExpectation newTaskExpectation = new TaskExpectation();
            newTaskExpectation.expectation = expectation;
            newTaskExpectation.expectationGuid = expectationGuid;
            return newTaskExpectation;
        }

    }

}

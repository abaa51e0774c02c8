namespace DataProviders.Models.Task
{
    /// <summary>
    /// Id is fixed at construction; only Name can change afterwards.
    /// </summary>
    public class TaskCategoryModel
    {
        private int _id;

        public int Id
        {
            get
            {
                return _id;
            }
        }

        public string Name { get; set; }

        public TaskCategoryModel(int id, string name)
        {
            _id = id;
            this.Name = name;
        }
    }
}

namespace DipsProject
{
    /// <summary> Message to create a rock mass view with the project as the data </summary>
    public class CreateRockMassViewMessage
    {
        public Project Project { get; }
        /// <summary>
        /// The whole project is passed as the data source for the new view. The message holds a
        /// reference to it, not a copy.
        /// </summary>
        public CreateRockMassViewMessage(Project project)
        {
            this.Project = project;
        }
    }
}

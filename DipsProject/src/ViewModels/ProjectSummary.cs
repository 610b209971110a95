/*
 * Holds an editable copy of a project summary's title, analysis, author, company, creation date
 * and five comment lines, and converts to and from the API class of the same name. FromAPIClass
 * turns every null field into an empty string, which AnyComments relies on when it reads each
 * comment's Length. ToAPIClass copies the strings back unchanged.
 */
using System.ComponentModel;

namespace DipsProject.ViewModels
{
    public class ProjectSummary
    {
        /// <summary>
        /// Example: an API summary with only Author set yields that Author and empty strings in the
        /// other nine properties.
        /// </summary>
        public static ProjectSummary FromAPIClass(DipsAPI.ProjectSummary apiData)
        {
            return new ProjectSummary()
            {
                ProjectTitle = apiData.ProjectTitle??string.Empty,
                Analysis = apiData.Analysis??string.Empty,
                Author = apiData.Author??string.Empty,
                Company = apiData.Company??string.Empty,
                DateCreated = apiData.DateCreated??string.Empty,
                Comment1 = apiData.Comment1??string.Empty,
                Comment2 = apiData.Comment2??string.Empty,
                Comment3 = apiData.Comment3??string.Empty,
                Comment4 = apiData.Comment4??string.Empty,
                Comment5 = apiData.Comment5??string.Empty,
            };
        }

        /// <summary>
        /// Empty strings stay empty here rather than turning back into null.
        /// </summary>
        public static DipsAPI.ProjectSummary ToAPIClass(ProjectSummary modelData)
        {
            return new DipsAPI.ProjectSummary
            {
                ProjectTitle = modelData.ProjectTitle,
                Analysis = modelData.Analysis,
                Author = modelData.Author,
                Company = modelData.Company,
                DateCreated = modelData.DateCreated,
                Comment1 = modelData.Comment1,
                Comment2 = modelData.Comment2,
                Comment3 = modelData.Comment3,
                Comment4 = modelData.Comment4,
                Comment5 = modelData.Comment5,
            };
        }

        /// <summary>
        /// The empty Category places all ten properties in one unnamed group, and DisplayName gives
        /// each its label in the component-model metadata.
        /// </summary>
        [Category("")]
        [DisplayName("Project Title")]
        public string ProjectTitle { get; set; }

        [Category("")]
        [DisplayName("Analysis")]
        public string Analysis { get; set; }

        [Category("")]
        [DisplayName("Author")]
        public string Author { get; set; }

        [Category("")]
        [DisplayName("Company")]
        public string Company { get; set; }

        [Category("")]
        [DisplayName("Date Created")]
        public string DateCreated { get; set; }

        [Category("")]
        [DisplayName("Comment 1")]
        public string Comment1 { get; set; }

        [Category("")]
        [DisplayName("Comment 2")]
        public string Comment2 { get; set; }

        [Category("")]
        [DisplayName("Comment 3")]
        public string Comment3 { get; set; }

        [Category("")]
        [DisplayName("Comment 4")]
        public string Comment4 { get; set; }

        [Category("")]
        [DisplayName("Comment 5")]
        public string Comment5 { get; set; }

        /// <summary>
        /// True when at least one of the five comments is non-empty; each comment must be non-null,
        /// which FromAPIClass guarantees.
        /// </summary>
        public bool AnyComments()
        {
            return (Comment1.Length > 0) ||
                   (Comment2.Length > 0) ||
                   (Comment3.Length > 0) ||
                   (Comment4.Length > 0) ||
                   (Comment5.Length > 0);
        }
    }
}

/*
 * Plain settings object for one federated working entry, whose ToString gives its display label.
 */
namespace App
{
    public class FederatedWorkingConfig
    {
        /// <summary>
        /// Returns DisplayName when it is non-empty and otherwise Name, which may itself be null.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.DisplayName))
            {
                return this.DisplayName;
            }

            return this.Name;
        }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Server starts as an empty string, while the other string properties start as null.
        /// </summary>
        public string Server { get; set; } = string.Empty;

        public string System { get; set; }

        public string PracticeId { get; set; }

        public bool Default { get; set; }
    }
}

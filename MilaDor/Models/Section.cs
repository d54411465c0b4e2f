using System.Collections.Generic;

namespace MilaDor.Models
{
    public class Section : ContentBase
    {
        public List<Category> Categories { get; set; } = new List<Category>();

        /// <summary>
        /// The share of exam questions that this section takes, from and to, in percent.
        /// </summary>
        public int PercentageFrom { get; set; }
        public int PercentageTo { get; set; }
    }
}

/*
 * Groups a user's name, position, site and division with the products they used, their per-product
 * statuses and a failed-course count.
 */
using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
    public class ParentMIRIVOCombinedDescendants
    {
        public int MultiUserId { get; set; }
        public string NameText { get; set; }
        public string Surname { get; set; }
        public string Position { get; set; }
        public string Site { get; set; }
        public string Division { get; set; }
        /// <summary>
        /// Neither list is initialised, so both stay null until assigned.
        /// </summary>
        public List<ProductsUsed> l_MultiProducts { get; set; }
        public List<MIRIVOCombinedDescendantsQuery> l_ProductStatuses { get; set; }
        public int NoOfFailedCourses { get; set; }
    }
}

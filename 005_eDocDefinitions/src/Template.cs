/*
 * Describes zone-OCR templates: TemplateDefinition names one template file with a title, comment
 * and category, and ZoneOCRTemplates groups definitions under one category.
 */
using System.Collections.Generic;

namespace eDocDefinitions
{
    public class TemplateDefinition
    {
        private string mTitle;
        public string Title
        {
            get { return mTitle; }
            set { mTitle = value; }
        }

        private string mComment;
        public string Comment
        {
            get { return mComment; }
            set { mComment = value; }
        }

        private string mFileName;
        public string FileName
        {
            get { return mFileName; }
            set { mFileName = value; }
        }
        private ZoneTemplateSource mCategory;
        public ZoneTemplateSource Category
        {
            get { return mCategory; }
            set { mCategory = value; }
        }
    }
    public class ZoneOCRTemplates
    {
        private ZoneTemplateSource mCategory;
        public ZoneTemplateSource Category
        {
            get { return mCategory; }
            set { mCategory = value; }
        }

        /// <summary>
        /// This public field starts as an empty list, so it is never null unless reassigned;
        /// nothing checks that each template's Category matches the group's Category.
        /// </summary>
        public List<TemplateDefinition> Templates = new List<TemplateDefinition>();
    }
}

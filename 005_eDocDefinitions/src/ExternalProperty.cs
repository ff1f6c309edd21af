namespace eDocDefinitions
{
    /// <summary>
    /// Просто набор свойств, для обработки в разных местах.
    /// </summary>
    public class ExternalProperty
    {
        /// <summary>
        /// Destination of property
        /// </summary>
        private PropertyDestination mDestination = PropertyDestination.pdCommon;
        /// <summary>
        /// A new property is common and of string type until changed; Name, URLDescription and
        /// Value start null.
        /// </summary>
        public PropertyDestination Destination
        {
            get { return mDestination; }
            set { mDestination = value; }
        }

        public string Name { get; set; }
        public string URLDescription { get; set; }
        public string Value { get; set; }

        private PropertyType mPropType = PropertyType.ptString;
        public PropertyType PropType
        {
            get { return mPropType; }
            set { mPropType = value; }
        }
    }
}

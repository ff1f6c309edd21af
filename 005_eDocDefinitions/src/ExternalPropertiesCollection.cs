using System;
using System.Collections.Generic;

namespace eDocDefinitions
{
    /// <summary>
    /// Коллекция свойств, которые необходимо вернуть назад на сервер.
    /// </summary>
    public class ExternalPropertiesCollection
    {
        private List<ExternalProperty> mProperties = new List<ExternalProperty>();
        /// <summary>
        /// The list is exposed directly, so callers can add two properties with the same name;
        /// GetProperty then only ever returns the first.
        /// </summary>
        public List<ExternalProperty> Properties
        {
            get { return mProperties; }
        }

        /// <summary>
        /// В случае если свойство не найдено, создает свойство в списке.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public ExternalProperty GetProperty(string propertyName)
        {
        	ExternalProperty res = null;
        	for (int i = 0; i < mProperties.Count; i++) {
                // Comparison ignores case under the current culture, so "title" finds "Title". A
                // null name matches a property whose Name is null.
                if (String.Compare(mProperties[i].Name, propertyName, true) == 0)
                {
                	res = mProperties[i];
                    break;
                }
        	}
            
        	// Never returns null: a missing name is appended, so even a plain lookup grows the
        	// list.
        	if (res == null) {
        		res = new ExternalProperty();
        		res.Name = propertyName;
        		mProperties.Add(res);
        	}
                
        	return res;
        }        
    }
}

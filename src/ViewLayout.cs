using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// Root of a layout: the views shown together in a game state, held by its public View
	/// fields. ViewManager loads one layout at a time.
	/// </summary>
	public class ViewLayout : MonoBehaviour {
		/// <summary>
		/// The view fields of this layout type, in declaration order.
		/// </summary>
		public List<FieldInfo> GetViewFields() {
			List<FieldInfo> fields = new List<FieldInfo>();
			foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
				if (typeof(View).IsAssignableFrom(field.FieldType)) {
					fields.Add(field);
				}
			}

			return fields;
		}

		/// <summary>
		/// The live views of this layout, in field order, each once.
		/// </summary>
		public List<View> GetViews() {
			List<View> views = new List<View>();
			foreach (FieldInfo field in GetViewFields()) {
				View view = field.GetValue(this) as View;
				if (view != null && !views.Contains(view)) {
					views.Add(view);
				}
			}

			return views;
		}
	}
}

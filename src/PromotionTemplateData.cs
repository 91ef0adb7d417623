/*
 * Holds a template's Promotion and fires onChange only when a different instance is assigned.
 */
using System;

namespace Bellanor
{
	public class PromotionTemplateData : Control
	{
		private Promotion _promotion;

		public Promotion promotion
		{
			get { return _promotion; }
			set 
			{
				if (_promotion != value)
				{
					_promotion = value;
					Utils.Fire(onChange);
				}
			}
		}

		public Action onChange { get; set; }
	}
}

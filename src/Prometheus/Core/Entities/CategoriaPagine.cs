/*
 * Groups pages under a named category with HTML text, mapped from Italian JSON keys, and compares
 * categories by value.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
namespace Prometheus.Core.Entities {
    public class CategoriaPagine {
		[JsonProperty("id")]
		public string Id { get; set; }
		[JsonProperty("nome")]
		public string Name { get; set; }
		[JsonProperty("testo")]
		public string HtmlText { get; set; }
		[JsonProperty("pagine")]
		public List<PageContainer> Pages { get; set; }

		/// <summary>
		/// Pages are compared in order with PageContainer.Equals only when both lists exist. If
		/// either list is null the comparison is skipped, so a category with no pages equals one
		/// with pages whenever the other fields match.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj is not CategoriaPagine)
				return false;
			bool equals = true;
			CategoriaPagine o = (CategoriaPagine)obj;
			if (this.Id != o.Id) equals = false;
			if (this.Name != o.Name) equals = false;
			if (this.HtmlText != o.HtmlText) equals = false;
			if (this.Pages != null && o.Pages != null) {
				if (this.Pages.Count != o.Pages.Count) equals = false;
				else {
					for (int i = 0; i < this.Pages.Count; i++) {
						if (!this.Pages[i].Equals(o.Pages[i]))
							equals = false;
					}
				}
			}
			return equals;
		}
	}
}

// Stand-in of the app's backend for local runs and tests: the shop's data (what the products ask, the carts and orders) held in memory.
using System.Text.Json.Nodes;

namespace Backend;

/// <summary>What the shop knows of a catalogue product beyond its name and price.</summary>
public class ShopProduct
{
	/// <summary>Only for adults: the age is confirmed before it goes into the cart.</summary>
	public bool MaggioreEta { get; set; }
	/// <summary>Items left; null for no limit.</summary>
	public int? Giacenza { get; set; }
	public string DicituraQuantita { get; set; } = "Quantità";
	public string BottoneOrdina { get; set; } = "Aggiungi al carrello";
	/// <summary>Delivered at home: the cart then asks the address, the day and the hour.</summary>
	public bool Consegna { get; set; }
	/// <summary>Booked on a day (NewBookPage) rather than put straight into the cart; Giacenza is then the places of each day.</summary>
	public bool Prenotazione { get; set; }
	/// <summary>Days (yyyy-MM-dd) it cannot be booked.</summary>
	public List<string> GiorniOut { get; set; } = new();
	/// <summary>Who can serve it (ReservationUser shape: id, nome, cognome).</summary>
	public JsonArray Operatori { get; set; } = new();
	/// <summary>A booking code is asked first: an existing one joins that booking, a blank one makes a new code.</summary>
	public bool RichiediCodice { get; set; }
	/// <summary>Its price may change before the order is made (the cart offers to tell the customer).</summary>
	public bool PrezzoVariabile { get; set; }
	/// <summary>Fields its order asks once confirmed (MissingField shape: id, campo, tipo, obbligatorio), answered on CartUserFieldPage.</summary>
	public JsonArray Campi { get; set; } = new();
}

/// <summary>A line of an order: a product and its quantity.</summary>
public class OrderLine
{
	public string Id { get; set; }
	public string IdProdotto { get; set; }
	public string Nome { get; set; }
	public int Qta { get; set; }
	public decimal Prezzo { get; set; }
	/// <summary>The course (ordine_pietanza) the line is served in.</summary>
	public string Portata { get; set; } = "1";
	/// <summary>Booked lines: the day (yyyy-MM-dd), the operator and the booking code.</summary>
	public string DataServizio { get; set; }
	public string IdOperatore { get; set; }
	public string Codice { get; set; }
}

/// <summary>An order of a viewer: "carrello" while it is the open cart, then "confermato".</summary>
public class ShopOrder
{
	public string Id { get; set; }
	/// <summary>The user id, or "d:" + device for a guest.</summary>
	public string Viewer { get; set; }
	public string Stato { get; set; } = "carrello";
	public string DataRichiesta { get; set; }
	public bool Pagato { get; set; }
	public string IdPagamento { get; set; }
	/// <summary>The coupon used and its discount in percent.</summary>
	public string Coupon { get; set; }
	public int Sconto { get; set; }
	public List<OrderLine> Lines { get; set; } = new();
	/// <summary>Delivery: who, where, the day (yyyy-MM-dd) and the hour slot id.</summary>
	public string Destinatario { get; set; }
	public string Indirizzo { get; set; }
	public string Note { get; set; }
	public string DataConsegna { get; set; }
	public string IdFascia { get; set; }
	/// <summary>The customer asked to be told if a price in the cart changes.</summary>
	public bool NotificaPrezzo { get; set; }
	/// <summary>Answers to the order's fields by field id; a file field keeps the name of the file sent.</summary>
	public Dictionary<string, string> Risposte { get; set; } = new();
	/// <summary>Delivery postcode, town and province ids (api_destinazione).</summary>
	public string IdCap { get; set; }
	public string IdComune { get; set; }
	public string IdProvincia { get; set; }
	public decimal Totale => Lines.Sum(l => l.Prezzo * l.Qta);
	/// <summary>The coupon's discount on the lines, to the cent as the cart shows it.</summary>
	public decimal ScontoCoupon => Math.Round(Totale * Sconto / 100, 2);
	/// <summary>What the order costs once its coupon is taken off.</summary>
	public decimal DaPagare => Totale - ScontoCoupon;
}

public partial class BackendState
{
	/// <summary>Shop details of the catalogue's products, by product id.</summary>
	public Dictionary<string, ShopProduct> ShopProducts { get; set; } = new();
	public List<ShopOrder> Orders { get; set; } = new();
	/// <summary>Delivery hour slots (FasciaOraria shape: id, dalle, alle).</summary>
	public JsonArray FasceConsegna { get; set; } = new();
	/// <summary>The courses the lines of an order are served in (Portata shape: order, name).</summary>
	public JsonArray Portate { get; set; } = new();
	/// <summary>Where the shop delivers: provinces, towns (id_root: the province) and postcodes (id_root: the town), each {id, valore, id_root}.</summary>
	public JsonArray Province { get; set; } = new();
	public JsonArray Comuni { get; set; } = new();
	public JsonArray CapConsegna { get; set; } = new();
	/// <summary>The postcode id each viewer receives deliveries at (delivery preferences).</summary>
	public Dictionary<string, string> PreferenzeConsegna { get; } = new();
	/// <summary>Coupon codes and their discount in percent.</summary>
	public Dictionary<string, int> Coupons { get; set; } = new();
	/// <summary>How an order can be paid (PaymentMethod shape: id, metodo, ecommerce, gateway, costo ...).</summary>
	public JsonArray PaymentMethods { get; set; } = new();

	/// <summary>The viewer's open cart, made when asked to.</summary>
	public ShopOrder Cart(string viewer, bool make = false)
	{
		var c = Orders.FirstOrDefault(o => o.Viewer == viewer && o.Stato == "carrello");
		if (c == null && make)
			Orders.Add(c = new ShopOrder { Id = (Orders.Select(o => int.Parse(o.Id)).DefaultIfEmpty().Max() + 1).ToString(), Viewer = viewer });
		return c;
	}
}

using System.Xml.Serialization;
using System.Windows.Forms;

namespace SEPAmacher
{
	/// <summary>
	/// Dies ist die Nachbildung des ISO Komplexdatentyp CountryCode
	/// </summary>
	public class CountryCode
	{
	}


	/// <summary>
	/// Die nachbildung des ISO Komplexdatentyps ActiveOrHistoricCurrencyCode
	/// </summary>
	public class ActiveOrHistoricCurrencyCode
	{
	}

	/// <summary>
	/// Die nachbildung des ISO Komplexdatentyps ActiveOrHistoricCurrencyCodeEUR
	/// </summary>
  public class ActiveOrHistoricCurrencyCodeEUR
  {
    /// <summary>
    /// Only the EUR currency code is modelled here, so this type carries the fixed value EUR.
    /// </summary>
    private string value = "EUR";

  }

	#region DecimalTime

	/// <summary>
	/// Kept as an empty placeholder for the ISO type of the same name.
	/// </summary>
	public class DecimalTime
	{
	}

    #endregion



}

namespace Prometheus.Core.Entities
{
    /// <summary>
    /// Summary element type.
    /// 
    /// Summary is the condensed version of the info you show at the top (of a list, a page, etc)
    /// 
    /// For example the users point card in the last purchase or in CustomerMovment header
    /// </summary>
    public enum SummaryElementType
    {
        /// <summary>
        /// The only member. Being first, it is 0, the enum default.
        /// </summary>
        TesseraPunti
    }
}

/*
 * Holds a survey question with its answers and builds a display label that includes the answer
 * count.
 */
using System;
using System.Collections.Generic;
using Valsaria.Resources;

namespace Prometheus.Core.Entities
{
    public class Question
    {
        public string id { get; set; }
        public string id_domanda { get; set; }
        public string id_sondaggio { get; set; }
        public List<Answer> risposte { get; set; }
        public int risposte_totali { get; set; }
        public string testo { get; set; }


        public string FormattedText
        {
            get
            {
                string RisOra;
                // Zero and counts above one use the Answers key, and exactly one uses Answer. So a
                // count of 3 gives testo followed by " (3 ", the Answers text and ")".
                if (risposte_totali > 1 || risposte_totali == 0)
                {
                    RisOra = Strings.Get("Answers");
                }
                else
                {
                    RisOra = Strings.Get("Answer");
                }
                return testo + " (" + risposte_totali.ToString() + " " + RisOra + ")";
            }
        }

        public EventHandler Appearing { get; set; }
    }
}

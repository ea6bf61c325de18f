/*
 * Button record whose Params text is reduced to a list of numeric parameters.
 */
using System.Linq;
using AlohaRelay.Model.Dbf.Common;

namespace AlohaRelay.Model.Dbf.Dict
{
    public class BTN : ModelBase
    {
        [Data]
        public double Id { get; set; }
        [Data]
        public string Text { get; set; }
        [Data]
        public string Params { get; set; }

        /// <summary>
        /// Cuts Params at the first ';', keeps only digits and commas, splits on commas and keeps
        /// the entries at even positions. Example: "12,A,34;x" becomes "12,,34", splits to "12", ""
        /// and "34", and yields "12" and "34".
        /// </summary>
        public string[] ParamsList 
        {
            get
            {
                var parameters = CleanParams(Params);
                if (!string.IsNullOrEmpty(parameters))
                {
                    return parameters.Split(',').Where((x, i) => i % 2 == 0).ToArray();
                }
                return new string[0];
            }
        }

        /// <summary>
        /// Null when there are no parameters; ParamsList is parsed again on each read.
        /// </summary>
        public string FirstParam => ParamsList.Any() ? ParamsList.First() : null;

        private string CleanParams(string parameters)
        {
            if (!string.IsNullOrEmpty(parameters))
            {
                if (parameters.Contains(";"))
                {
                    parameters = parameters.Substring(0, parameters.IndexOf(";"));
                }

                parameters = new string(parameters.Where(c => char.IsDigit(c) || c == ',').ToArray());
            }
            return parameters;
        }
    }
}

/*
 * Pairs a model number string with the text shown for it in the interface; the constructor stores
 * both values through their properties, and the class holds no other logic.
 */
namespace CaltaRix.Models
{
    public class ModelNumberPar
    {
        private string modelNumber;

        public string ModelNumber
        {
            get { return modelNumber; }
            set { modelNumber = value; }
        }
        private string diplayModelNumber;

        public string DiplayModelNumber
        {
            get { return diplayModelNumber; }
            set { diplayModelNumber = value; }
        }

        public ModelNumberPar(string modelNumber, string displayModelNumber)
        {
            this.ModelNumber = modelNumber;
            this.DiplayModelNumber = displayModelNumber;
        }
    }
}

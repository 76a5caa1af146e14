/*
 * Declares an internal class whose constructor only calls the base constructor.
 */
namespace DSGraphLibs
{
   internal class FLVSourceSplitter
   {
        public FLVSourceSplitter() : base()
        {
        }
   }
}

/*
 * Declares a public class whose constructor only calls the base constructor.
 */
namespace DSGraphLibs
{
   public class ProfileManagment
   {
        public ProfileManagment() : base()
        {
        }
   }
}

/*
 * Lists user roles with explicit numbers, so inserting a member does not renumber the existing
 * ones.
 */
namespace Lorlelio.SmartGraph3.BusinessLayer.User.Model
{
    /*! \addtogroup BusinessLayer
     *  @{
     */

    public enum SG3UserRoleTypeEnum
    {
        Unknown=0,
        DataViewer=1,
        DeviceManager=2,
        Administrator=3
    }
    
    /// @}
}

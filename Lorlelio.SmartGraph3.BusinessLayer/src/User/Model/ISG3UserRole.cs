/*
 * Declares a user role that pairs its SG3UserRoleTypeEnum with a description.
 */
namespace Lorlelio.SmartGraph3.BusinessLayer.User.Model
{
    /*! \addtogroup BusinessLayer
     *  @{
     */

    public interface ISG3UserRole
    {
        SG3UserRoleTypeEnum UserRole { get; }
        string Description { get; }
    }

    /// @}
}

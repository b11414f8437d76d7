/*
 * Lists the results of user operations. NoError is first, so it is zero and is the enum's default
 * value.
 */
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.User.Model
{
    /*! \addtogroup BusinessLayer
     *  @{
     */
    
    [Serializable]
    public enum SG3UserErrorEnum
    {
        NoError,
        UserNotFound,
        PasswordInvalid,
        UserNotAuthorized,
        UserNameDuplicate,
        OtherError
    }
    
    /// @}
}

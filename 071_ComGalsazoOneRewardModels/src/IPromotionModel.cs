using Com.Galsazo.One.Reward.Models;

namespace Com.Galsazo.One.Reward.Models
{
    public partial interface IPromotionModel
    {
        
    }
}

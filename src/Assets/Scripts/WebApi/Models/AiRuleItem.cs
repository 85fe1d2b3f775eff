/*
 * Named numeric setting; AiRule.Settings holds an array of these.
 */
namespace Assets.Scripts.WebApi.Models
{
    public class AiRuleItem
    {
        
        public string Key { get; set; }
        public double Value { get; set; }
    }
}

/*
 * Implements ICompanySetting by passing the key and fallback straight to
 * DbLogic.GetCompanySetting.
 */
using zalbeRex.Interfaces;

namespace PellaTra.Logic
{
    public class CompanySettingLogic : ICompanySetting
    {
        public TType GetCompanySetting<TType>(string key, TType defaultIfNotFound)
        {
            return DbLogic.GetCompanySetting(key, defaultIfNotFound);
        }
    }
}

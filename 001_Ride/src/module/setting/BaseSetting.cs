/*
 * Base for settings objects that keep one model in memory and mirror it to local storage under a
 * key that each subclass supplies. The model is loaded on first access. Reset and SaveSomeSetting
 * replace it and then write it back.
 */
using Ride.util;

namespace Ride.module.setting
{
    public abstract class BaseSetting<Model> where Model : new()
    {
        private Model mModel;
        public abstract string LocalDataKey();

        public Model Load4Local()
        {
            Model model = JsonUtils.FromJson<Model>(LocalData.Get(LocalDataKey(), ""), false);
            return model ?? new Model();
        }

        protected Model GetModel()
        {
            if (mModel == null)
            {
                mModel = Load4Local();
                if (mModel == null)
                    Reset();
            }

            return mModel;
        }

        public virtual void Reset()
        {
            // The field is assigned before Save2Local, so the GetModel call inside Save2Local
            // returns this new model instead of loading the stored one again.
            mModel = new Model();
            Save2Local();
        }

        public virtual void SaveSomeSetting(Model model)
        {
            mModel = model;
            Save2Local();
        }

        public void Save2Local()
        {
            LocalData.PutObj(LocalDataKey(), GetModel());
        }
    }
}

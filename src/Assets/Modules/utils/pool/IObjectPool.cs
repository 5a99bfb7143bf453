namespace Assets.modules.utils.pool
{
    public interface IObjectPool
    {
        /// <summary>
        /// A free object, made with args when none is free.
        /// </summary>
        T getObject<T>(object args = null) where T : IPoolableObject;
    }
}

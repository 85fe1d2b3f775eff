using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;

namespace Assets.Platform.WebApi {
    public class LevelsService : ServerWebApi {
        //весь набор уровней пользователей, которые есть в системе
        public void GetAll(System.Action<Levels[]> callback) {
            // Returns the whole set of user levels in the system.
            RequestAuth("levels/getAll", callBack: callback);
        }
    }
}

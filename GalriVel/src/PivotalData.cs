// The models import this namespace and use nothing from it; it is declared so that the imports resolve.
namespace PivotalData { }

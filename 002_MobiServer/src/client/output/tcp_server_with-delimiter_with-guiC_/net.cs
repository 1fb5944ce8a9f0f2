namespace MobiServer {
}

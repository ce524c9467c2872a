"""Stand-in for the gap server of a Smart Control installation (StartGapServer, SendImageToGapServer).

On port 12345 it reads the two images of one call, one connection each, and writes out.png in its working
folder. Python's standard library has no JPEG decoder, so out.png is the analysed (first) image, unchanged.
A connection that sends nothing is ignored; the server exits after a minute without a call.
"""
import os
import socket


def serve(port, count):
    with socket.create_server(("127.0.0.1", port)) as server:
        server.settimeout(60)
        images = []
        while True:
            try:
                connection, _ = server.accept()
            except socket.timeout:
                return
            with connection:
                data = b"".join(iter(lambda: connection.recv(65536), b""))
            if data:
                images.append(data)
            if len(images) == count:
                with open("out.png.part", "wb") as out:
                    out.write(images[0])
                os.replace("out.png.part", "out.png")
                images = []


if __name__ == "__main__":
    serve(12345, 2)

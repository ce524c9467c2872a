"""Stand-in for the edges server of a Smart Control installation (StartEdgesServer, SendImageToEdgesServer).

The same as gap_server.py on port 12346, with the three images of one call: out.png is the first, unchanged.
"""
from gap_server import serve

if __name__ == "__main__":
    serve(12346, 3)
